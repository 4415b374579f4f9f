using System;

namespace InstallationPackage.Wizard
{
    /// <summary>
    /// Marks the connection properties a base installation shows in the property grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BasicInstallAttribute : Attribute
    {
    }
}
