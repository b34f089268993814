/*
 * Tests the updater against a local HTTP server run on a background thread, with the game's folder
 * made the current folder. Each test gets a fresh temporary root holding a server folder, whose
 * versions.txt maps installed version 0.9 to 1.0 and 1.0 to 1.1, and a game folder. The updater's
 * callbacks set one shared event and record the last error and progress, so an asynchronous step
 * is awaited by Wait. Dispose closes the listener, which ends the serving thread, and restores the
 * old folder before deleting the root.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests change the current folder, the game's folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LaunchieTests : IDisposable {
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string _served;
    private readonly string _oldDirectory = Directory.GetCurrentDirectory();
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _url = "http://127.0.0.1:" + FreePort();
    private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
    private Exception _error;
    private double _progress;

    public LaunchieTests() {
        // The 1.0_1.1 subfolder holds what the update from 1.0 to 1.1 serves, the patch and the
        // release notes; _served is its parent, the server folder.
        _served = Directory.CreateDirectory(Path.Combine(_root, "server", "1.0_1.1")).Parent.FullName;
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(_root, "game")).FullName);
        // With these lines, Check on 1.0 reports 1.1, on 1.1 reports no update, and on 0.9 reports
        // 1.0, whose folder serves no release notes.
        File.WriteAllText(Path.Combine(_served, "versions.txt"), "0.9 1.0\n1.0 1.1\n");
        _listener.Prefixes.Add(_url + "/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose() {
        _listener.Close();
        Directory.SetCurrentDirectory(_oldDirectory);
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Binding port 0 lets the system pick a free port, which is released again; it gives the
    /// listener's URL and, when left unbound, an address where connections fail.
    /// </summary>
    private static int FreePort() {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// Serves the files under _served, 404 for any other path.
    /// </summary>
    private void Serve() {
        try {
            while (true) {
                HttpListenerContext context = _listener.GetContext();
                // The URL path is mapped under the served folder, so /1.0_1.1/patch.zip reads
                // server/1.0_1.1/patch.zip.
                string path = Path.Combine(_served, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(path)) {
                    byte[] data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data);
                } else {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        } catch (Exception) {
            // The listener was closed.
        }
    }

    private Launchie.Launchie Create(string url, string version) {
        var launchie = new Launchie.Launchie(url, version);
        launchie.setOnDone(() => _done.Set());
        launchie.setOnError(ex => { _error = ex; _done.Set(); });
        launchie.setOnProgress(progress => _progress = progress);
        return launchie;
    }

    /// <summary>
    /// Fails the test after ten seconds without OnDone or OnError, then resets the event so the
    /// next step waits for its own signal.
    /// </summary>
    private void Wait() {
        Assert.True(_done.Wait(10000));
        _done.Reset();
    }

    /// <summary>
    /// Serves 1.0_1.1/patch.zip with the given entries; a null text makes a folder entry.
    /// </summary>
    private void ServePatch(params (string name, string text)[] entries) {
        using ZipArchive zip = ZipFile.Open(Path.Combine(_served, "1.0_1.1", "patch.zip"), ZipArchiveMode.Create);
        foreach (var (name, text) in entries) {
            ZipArchiveEntry entry = zip.CreateEntry(name);
            if (text != null) {
                using var writer = new StreamWriter(entry.Open());
                writer.Write(text);
            }
        }
    }

    /// <summary>
    /// Checks for an update, downloads the patch and extracts it, as a launcher does.
    /// </summary>
    private void DownloadAndExtract() {
        // Check runs to completion before returning, while Download and Extract each finish
        // through OnDone or OnError.
        Launchie.Launchie launchie = Create(_url, "1.0");
        Assert.Equal(1, launchie.Check());
        launchie.Download();
        Wait();
        Assert.Null(_error);
        Assert.Equal(100, _progress);
        launchie.Extract();
        Wait();
    }

    [Fact]
    public void CheckFindsAnUpdateNoUpdateOrFails() {
        Launchie.Launchie launchie = Create(_url, "1.0");
        Assert.Equal(1, launchie.Check());
        Assert.Equal("1.1", launchie.getAvailableVersion());
        Assert.Equal(0, Create(_url, "1.1").Check());
        Assert.Null(_error);
        // An address nobody listens on makes Check return -1 and report the error before it
        // returns.
        Assert.Equal(-1, Create("http://127.0.0.1:" + FreePort(), "1.0").Check());
        Assert.NotNull(_error);
    }

    [Fact]
    public void ReleaseNotesArriveBeforeDoneAndMissingNotesReachOnError() {
        File.WriteAllText(Path.Combine(_served, "1.0_1.1", "release_notes.txt"), "New level");
        Launchie.Launchie launchie = Create(_url, "1.0");
        launchie.Check();
        string notesAtDone = null;
        // Replacing OnDone to read the notes when it fires shows they are stored before OnDone is
        // called.
        launchie.setOnDone(() => { notesAtDone = launchie.getReleaseNotes(); _done.Set(); });
        launchie.DownloadReleaseNotes();
        Wait();
        Assert.Equal("New level", notesAtDone);

        Launchie.Launchie withoutNotes = Create(_url, "0.9");
        withoutNotes.Check();
        withoutNotes.DownloadReleaseNotes();
        Wait();
        Assert.IsType<WebException>(_error);
    }

    [Fact]
    public void DownloadAndExtractPutThePatchUnderPatchFolder() {
        ServePatch(("version.txt", "1.1"), ("levels/", null), ("levels/level2.txt", "Level 2"));
        DownloadAndExtract();
        Assert.Null(_error);
        Assert.Equal(100, _progress);
        Assert.Equal("1.1", File.ReadAllText(Path.Combine("__patch", "version.txt")));
        Assert.Equal("Level 2", File.ReadAllText(Path.Combine("__patch", "levels", "level2.txt")));
        // The downloaded archive itself is not left among the extracted files.
        Assert.False(File.Exists(Path.Combine("__patch", "patch.zip")));
    }

    [Fact]
    public void ExtractBeforeDownloadDoesNothing() {
        Create(_url, "1.0").Extract();
        // Without a downloaded patch, Extract signals neither OnDone nor OnError.
        Assert.False(_done.IsSet);
        Assert.Null(_error);
        Assert.False(Directory.Exists("__patch"));
    }

    [Fact]
    public void EntryLeavingThePatchFolderIsRefused() {
        ServePatch(("../x", "outside"));
        DownloadAndExtract();
        Assert.IsType<IOException>(_error);
        // __patch/../x would land in the game folder as x; the entry is refused with an
        // IOException and x is not written.
        Assert.False(File.Exists("x"));
    }

    [Fact]
    public void FinishMergesThePatchAndDeletesListedFiles() {
        File.WriteAllText("version.txt", "1.0");
        File.WriteAllText("tutorial.txt", "old");
        Directory.CreateDirectory(Path.Combine("old", "sub"));
        Directory.CreateDirectory(Path.Combine("__patch", "levels"));
        File.WriteAllText(Path.Combine("__patch", "version.txt"), "1.1");
        File.WriteAllText(Path.Combine("__patch", "levels", "level2.txt"), "Level 2");
        File.WriteAllText(Path.Combine("__patch", "__del"), "tutorial.txt\nold\n");
        // Finish completes before returning here: it copies __patch over the game folder, deletes
        // each name listed in __del, a file and a folder with its subfolder, and leaves neither
        // __patch nor __del behind.
        Create(_url, "1.0").Finish();
        Assert.Null(_error);
        Assert.Equal("1.1", File.ReadAllText("version.txt"));
        Assert.Equal("Level 2", File.ReadAllText(Path.Combine("levels", "level2.txt")));
        Assert.False(File.Exists("tutorial.txt"));
        Assert.False(Directory.Exists("old"));
        Assert.False(Directory.Exists("__patch"));
        Assert.False(File.Exists("__del"));
    }

    [Fact]
    public void DebugAppendsErrorsToErrorFile() {
        Launchie.Launchie launchie = Create("http://127.0.0.1:" + FreePort(), "1.0");
        launchie.debug = true;
        launchie.ForceCheck();
        launchie.ForceCheck();
        // Each failed check appends one entry to crafty_error.txt, entries separated by a blank
        // line, so two checks give two entries.
        Assert.Equal(2, File.ReadAllText("crafty_error.txt").Split("\n\n", StringSplitOptions.RemoveEmptyEntries).Length);
    }
}
