// Stand-in for PAMHSMTSVLib (the interop library of the product's HSM service, a DCOM server):
// the PamHSMTSvClass coclass that the installer activates on a remote HSM server by its CLSID.
// No such server is registered here, so the activation by CLSID fails as it would on a machine
// without the HSM service.
namespace PAMHSMTSVLib
{
    using System.Runtime.InteropServices;

    [ComImport()]
    [Guid("6B7A3C1E-2F4D-4E8A-9C51-3D0E7B2A5F61")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PamHSMTSvClass
    {
    }
}
