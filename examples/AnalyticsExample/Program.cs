// Uses each feature of the analytics library the way an app would. Start the collect stand-in first
// and point SIMPLEGA_ENDPOINT at it (see README).
using System;
using System.IO;
using System.Threading;
using SimpleGAMeasurement;

var backup = Path.Combine(Path.GetTempPath(), "analytics-example.backup");
AppTrackingManager.StartTracking("UA-00000000-1", Guid.NewGuid().ToString(), "ExampleApp", "1.0.0", backup);
void Pause() => Thread.Sleep(300);

AppTrackingManager.SendStartTransaction(); Pause();
AppTrackingManager.SendEventTracking("book.open"); Pause();
AppTrackingManager.SendEventTracking("book", "import", "sample.pdf", 3); Pause();
AppTrackingManager.SendScreenTracking("BookShelf"); Pause();
AppTrackingManager.SendExceptionTracking("example failure", fatal: false); Pause();
AppTrackingManager.StartExperimental();
AppTrackingManager.SendScreenTracking("Settings"); Pause();
AppTrackingManager.EndExperimental();
AppTrackingManager.SendEndTransaction(); Pause();
AppTrackingManager.Backup();
Console.WriteLine($"sent; unsent hits saved to {backup}");
