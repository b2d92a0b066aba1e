// Stand-in for the maker's shared library: who runs the program.
using System;
using Core.Shared.Utilities.Interfaces.Security;

namespace Core.Shared.Utilities.Interfaces.Security
{
    public interface ISecurityDetailsProvider
    {
        (string UserName, bool IsAdministrator) GetCurrentIdentityDetails();
    }
}

namespace Core.Shared.Utilities.Security
{
    public sealed class SecurityDetailsProvider : ISecurityDetailsProvider
    {
        /// <summary>
        /// The user's name, and whether the process runs elevated (as administrator or root).
        /// </summary>
        public (string UserName, bool IsAdministrator) GetCurrentIdentityDetails() => (Environment.UserName, Environment.IsPrivilegedProcess);
    }
}
