// Example: a game's launcher that updates the game in the current folder.
// Usage: dotnet run -- <update server URL> <installed version>
using System;
using System.Threading;

var launchie = new Launchie.Launchie(args[0], args[1]);
var done = new AutoResetEvent(false);
bool failed = false;
launchie.setOnProgress(progress => Console.WriteLine($"progress {progress:0}%"));
launchie.setOnDone(() => done.Set());
launchie.setOnError(ex => {
    Console.WriteLine("error: " + ex.Message);
    failed = true;
    done.Set();
});

// Starts a step and waits for its OnDone or OnError.
bool Run(Action step) {
    failed = false;
    step();
    done.WaitOne();
    return !failed;
}

int check = launchie.Check();
if (check != 1) {
    Console.WriteLine(check == 0 ? $"no update for version {args[1]}" : "the update check failed");
    return;
}
Console.WriteLine($"update available: {args[1]} -> {launchie.getAvailableVersion()}");
if (Run(launchie.DownloadReleaseNotes)) {
    Console.WriteLine("release notes:\n" + launchie.getReleaseNotes());
}
if (!Run(launchie.Download) || !Run(launchie.Extract)) {
    return;
}
launchie.Finish();
if (!failed) {
    Console.WriteLine($"updated to {launchie.getAvailableVersion()}");
}
