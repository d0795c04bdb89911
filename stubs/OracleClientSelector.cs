// Stand-in for the OracleClientSelector library, which selects an xcopy-deployed Oracle client for the process.
// There is no Oracle client here: it only puts the given folder first on the process's PATH,
// where a client's libraries would be found.
using System;
using System.IO;

namespace OracleClientSelector
{
    public class OracleClientAutomaticSelector
    {
        public void SelectOracleClientFromXCopyVersion(string path)
        {
            Environment.SetEnvironmentVariable("PATH", path + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }
    }
}
