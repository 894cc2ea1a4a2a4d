/*
 * Reports finished archive extractions to the user and refreshes the directories that received
 * their output. When the archive request cache changes, the handler takes the requests whose
 * status is EXTRACTED or ERROR and builds one message from their file names. It shows that message
 * in an information dialog. It then re-fetches the file list of each parent directory of a
 * successful extraction. If the file view is showing one of those directories, it also resets the
 * main activity's update timer.
 */
using System;
using System.Linq;
using Android.App;
using Android.App.Admin;
using Android.App.Backup;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware.Camera2;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Support.V7.Content.Res;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Humanizer;
using Java.Util.Logging;
using Newtonsoft.Json.Linq;
using Put.Io.Client.Android.Code.Classes.UI.Adapters;
using Put.Io.Client.Android.Code.Classes.UI.Dialogs;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Views
{
    public partial class ItemsViewFragment : ControlledViewFragment
    {
        private enum FileNameType
        {
            ExistingDirectory,
            NewDirectory,
            FileWithinFolder
        };

        private void ExtractionRequests_OnChanged(object sender, EventArgs e)
        {
            // Requests still in progress are left out, so a change with nothing finished shows no
            // dialog.
            var extractions =
                ArchiveRequestCache.GetInstance()
                    .GetAllArchiveRequests().Where(i => i.Status == "EXTRACTED" || i.Status == "ERROR")
                    .ToList();
            if (extractions.Count == 0)
            {
                return;
            }

            var failedExtractions = extractions.Where(i => i.Status == "ERROR").ToList();
            var succeededExtractions = extractions.Where(i => i.Status == "EXTRACTED").ToList();
            // Aggregate without a seed throws on an empty sequence, which the early return rules
            // out. For example, "a.zip" and "b.rar" join to "a.zip,b.rar".
            var extractionNames = extractions.Select(i => i.FileName).Aggregate((a, b) => a + "," + b);
            var message = "";
            if (failedExtractions.Any() && succeededExtractions.Any())
            {
                // Both lists are non-empty in this branch, so both joins have at least one name.
                var succeededNames =
                    succeededExtractions.Select(i => i.FileName).Aggregate((a, b) => a + "," + b);
                var failedNames = failedExtractions.Select(i => i.FileName).Aggregate((a, b) => a + "," + b);
                // The plural depends only on the successful count, so one success with two
                // failures reads "the file".
                var pluralSuffix = succeededExtractions.Count == 1 ? "" : "s";
                message =
                    $"Looks like Put.io managed to extract the file{pluralSuffix}, '{succeededNames}', but failed with '{failedNames}'.";
            }
            else if (failedExtractions.Any())
            {
                message = extractions.Count == 1
                    ? $"Looks like Put.io couldn't extract the file, '{extractionNames}'."
                    : $"Looks like Put.io couldn't extract the following set of files, '{extractionNames}'.";
            }
            else if (succeededExtractions.Any())
            {
                message = extractions.Count == 1
                    ? $"Looks like Put.io managed to extract the file, '{extractionNames}'."
                    : $"Looks like Put.io managed to extract the following set of files, '{extractionNames}'.";
            }
            
            ShowInformation(message, "DefaultInformationDialog");
            
            try
            {
                // Distinct fetches a directory once even when several archives were extracted into
                // it.
                var parentDirectories = succeededExtractions.Select(i => i.ParentDirectoryId).Distinct().ToArray();
                foreach (var directoryId in parentDirectories)
                {
                    // An uncached id gets a new Directory built from that id. A cached entry that
                    // is not a Directory becomes null through the cast and is skipped.
                    var directory = (FileCache.GetInstance().Find(directoryId) ?? new Directory(directoryId)) as Directory;
                    directory?.GetFileList(_requestIdDirListRetrieval, true);
                }
                if (_currentViewType != PutIoViewType.File)
                {
                    return;
                }
                // A null current directory compares as id 0.
                if (parentDirectories.Contains(_currentDirectory?.Id ?? 0))
                {
                    _mainActivity?.ResetFragmentUpdateTimer();
                }
            }
            catch
            {
            }
        }
    }
}
