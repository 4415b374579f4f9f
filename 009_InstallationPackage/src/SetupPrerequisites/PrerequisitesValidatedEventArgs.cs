/*
 * Carries a validation result: the critical checker types that failed, and Success, which
 * PrerequisitesControl sets only when that array is empty.
 */
using System;

namespace SetupPrerequisites
{
    public class PrerequisitesValidatedEventArgs : EventArgs
    {
        public bool Success;
        public Type[] MissingPrerequisites;
        public PrerequisitesValidatedEventArgs(Type[] missingPrerequisites, bool success)
        {
            Success = success;
            MissingPrerequisites = missingPrerequisites;
        }
    }
}
