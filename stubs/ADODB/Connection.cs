// Stand-in for ADODB (the ActiveX Data Objects COM server of MDAC / Windows DAC): the Connection
// object and its Version, the version of the ADO library itself, "major.minor" as ADO reports it.
// This library is the ADO of the stand-in machine, so it reports its own assembly version.
using System.Reflection;

[assembly: AssemblyVersion("6.1.0.0")]

namespace ADODB
{
    public class Connection
    {
        public string Version
        {
            get
            {
                System.Version own = typeof(Connection).Assembly.GetName().Version;
                return string.Format("{0}.{1}", own.Major, own.Minor);
            }
        }
    }
}
