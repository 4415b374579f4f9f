/*
 * Defines a step that ProceederList runs in order by calling DoAction.
 */
namespace FormsPublisher
{
    public interface IProceeder
    {
        void DoAction();

        string Name
        {
            get;
        }
    }
}
