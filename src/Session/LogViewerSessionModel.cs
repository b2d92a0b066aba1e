/*
 * Session model that adds a Backup subfolder path, set on load, and a primary viewer session to
 * which it forwards Reset.
 */
namespace Core.Tools.LogViewer.Session;

using System.IO;
using Shared.Interfaces.Configuration;

public sealed class LogViewerSessionModel : SessionModel
{
    public LogViewerSessionModel()
    {
    }

    /// <summary>
    /// Stays null until OnLoaded runs.
    /// </summary>
    public string BackupFolder { get; private set; }
    public override void OnLoaded(string fileName)
    {
        base.OnLoaded(fileName);
        
        BackupFolder = Path.Combine(Folder, "Backup");
    }

    public void Reset()
    {
        Primary.Reset();
    }
    
    public ViewerSessionModel Primary { get; set; } = new ();
}
