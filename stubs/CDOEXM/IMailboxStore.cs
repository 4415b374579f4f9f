// Stand-in for CDOEXM (Exchange 2003's CDO for Exchange Management COM library): IMailboxStore,
// the mailbox interface that the ADSI object of a directory user offers when CDOEXM is present.
namespace CDOEXM
{
    public interface IMailboxStore
    {
        /// <summary>The DN of the mailbox store that holds the user's mailbox.</summary>
        string HomeMDB { get; }

        /// <summary>Creates the mailbox of the user in the store with the given DN.</summary>
        void CreateMailbox(string HomeMDBURL);
    }
}
