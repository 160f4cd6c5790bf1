namespace Alvotor.AppCtrl.AnyDVD.Agent
{
    /// <summary>
    /// Downloads and silently installs AnyDVD on a background thread.
    /// </summary>
    public class InstallUpdateAgent : InstallAgent
    {
        public void Install(string url)
        {
            Start(url, "SetupAnyDVD.exe", null);
        }
    }
}
