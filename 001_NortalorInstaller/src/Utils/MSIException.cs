/*
 * Carries a Windows Installer error code as an exception, so failed installer calls propagate as
 * that typed code.
 */
using Nortalor.Installer.Strings;
using System;
using System.Windows;
using static Nortalor.Installer.Utils.MSIInterop;

namespace Nortalor.Installer.Utils
{
    class MSIException : Exception
    {
        public MsiErrorCodes ErrorCode { get; set; }
        public MSIException(MsiErrorCodes pMsiErrorCodes)
        {
            ErrorCode = pMsiErrorCodes;
        }
    }
}
