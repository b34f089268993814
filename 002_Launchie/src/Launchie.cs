/*
 * Implements a self-updater that asks a server's versions.txt whether the running version has an
 * upgrade, then fetches release notes and a patch.zip from a per-update folder named
 * "current_available" under the base URL. The expected order is Check, then Download, then
 * Extract, then Finish. Download saves the zip into a fresh __patch folder on its own thread.
 * Extract unpacks it there, rejecting entries that resolve outside that folder. Finish copies
 * __patch over the working directory, removes it, and deletes every path listed in a __del file.
 * All operations share one _progress value and the same three callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;

using SharpCompress.Archives;
using SharpCompress.Archives.Zip;

namespace Launchie
{
    public sealed class Launchie
    {
        /// <summary>
        /// Base URL; versions.txt and every per-update folder are resolved directly beneath it.
        /// </summary>
        private string _url;
        private string _currentVersion;
        /// <summary>
        /// Target version taken from versions.txt by ForceCheck; null until a matching line is
        /// found, and it forms part of every download URL.
        /// </summary>
        private string _availableVersion;
        private string _release_notes;
        /// <summary>
        /// "/" on Unix and "\\" otherwise; used to build local paths and to convert separators in
        /// __del lines and zip entry names.
        /// </summary>
        private string _dirsep;
        /// <summary>
        /// Check result: -1 means not yet run or last attempt failed, 0 means no update, 1 means an
        /// update exists.
        /// </summary>
        private int _check;
        /// <summary>
        /// Percentage from 0 to 100 shared by release notes, download and extraction; each resets
        /// it to 0 right before raising OnDone.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Set only after a download finishes without error; Extract refuses to run until then.
        /// </summary>
        private bool _canExtract;
        /// <summary>
        /// Makes Extract run at most once per instance, even if it fails.
        /// </summary>
        private bool _extracted;

        private OnProgress _onProgress;
        private OnDone _onDone;
        private OnError _onError;

        /// <summary>
        /// When true, every caught exception is also appended to crafty_error.txt in the working
        /// directory.
        /// </summary>
        public bool debug;

        public void setOnProgress(OnProgress handler) {
            _onProgress = handler;
        }
        
        public void setOnDone(OnDone handler) {
            _onDone = handler;
        }

        public void setOnError(OnError handler) {
            _onError = handler;
        }

        public double getProgress() {
            return _progress;
        }

        public string getAvailableVersion() {
            return _availableVersion;
        }

        public string getReleaseNotes() {
            return _release_notes;
        }

        [DllImport("libc")]
        private static extern int uname(nint buf);

        /// <summary>
        /// Reads the first null-terminated string of the utsname struct filled by uname, which is
        /// sysname; any failure, such as libc being absent, yields false.
        /// </summary>
        private bool isMac() {
            nint buf = IntPtr.Zero;
            try {
                buf = Marshal.AllocHGlobal(8192);
                // This is a hacktastic way of getting sysname from uname()
                if (uname(buf) == 0) {
                    string os = Marshal.PtrToStringAnsi(buf);
                    if (os == "Darwin") {
                        return true;
                    }
                }
            } catch {
            } finally {
                if (buf != IntPtr.Zero) {
                    Marshal.FreeHGlobal(buf);
                }
            }
            return false;
        }

        /// <summary>
        /// Anything other than Unix, Xbox or MacOSX counts as Windows.
        /// </summary>
        private bool isWindows() {
            return Environment.OSVersion.Platform != PlatformID.Unix &&
                Environment.OSVersion.Platform != PlatformID.Xbox &&
                Environment.OSVersion.Platform != PlatformID.MacOSX;
        }

        private bool isUnix() {
            return Environment.OSVersion.Platform == PlatformID.Unix;
        }
        
        /// <summary>
        /// Each line of __del is a path, written with backslashes that are converted to the local
        /// separator. A file is deleted, or else a directory is deleted recursively; lines naming
        /// nothing are skipped.
        /// </summary>
        private void HandleDelFile() {
            FileInfo fInfo = new FileInfo("__del");
            if (fInfo.Exists) {
                string line;
                using StreamReader sr = new StreamReader(fInfo.OpenRead());
                while ((line = sr.ReadLine()) != null) {
                    line = line.Replace("\\", _dirsep);
                    FileInfo f = new FileInfo(line);
                    if (f.Exists) {
                        f.Delete();
                        // Polls with no timeout until the filesystem stops reporting the entry, so
                        // later steps never see it.
                        while (f.Exists) {
                            f.Refresh();
                        }
                    } else {
                        DirectoryInfo d = new DirectoryInfo(line);
                        if (d.Exists) {
                            d.Delete(true);
                            while (d.Exists) {
                                d.Refresh();
                            }
                        }
                    }
                }
                // Closes the reader explicitly because the using declaration would release the
                // handle only after the Delete below.
                sr.Close();
                fInfo.Delete();
            }
        }

        /// <summary>
        /// Walks __patch depth-first, mapping each path by removing "__patch" from its full name.
        /// For example, /app/__patch/bin/a.dll maps to /app//bin/a.dll, the same relative spot
        /// under /app.
        /// </summary>
        private void MergeRecursive(string dir) {
            DirectoryInfo currentDirectory = new DirectoryInfo(dir);

            foreach (DirectoryInfo dInfo in currentDirectory.GetDirectories()) {
                DirectoryInfo newFolder = new DirectoryInfo(dInfo.FullName.Replace("__patch",""));

                // Directories are created before recursing so the files copied inside them have a
                // parent to land in.
                if (!newFolder.Exists) {
                    newFolder.Create();
                    while (!newFolder.Exists) {
                        newFolder.Refresh();
                    }
                }
                MergeRecursive(dInfo.FullName);
            }
            foreach (var fInfo in currentDirectory.GetFiles()) {
                FileInfo fInfoNew = new FileInfo(fInfo.FullName.Replace("__patch", ""));
                // FileMode.Create truncates an existing target, so patch files fully replace the
                // installed ones.
                using var fOut = fInfoNew.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                using var fIn = fInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                CopyTo(fIn, fOut);
            }
        }
        /// <summary>
        /// Resolves a zip entry name against the absolute __patch folder and throws if the
        /// normalized result leaves it. For example, bin/a.dll under /app gives
        /// /app/__patch/bin/a.dll and passes, while ../x gives /app/x and throws.
        /// </summary>
        private string GetPatchEntryPath(string relativePath) {
            string sep = Path.DirectorySeparatorChar.ToString();
            string baseDir = Path.GetFullPath("__patch");
            // The trailing separator stops a sibling such as /app/__patchX from passing the prefix
            // test.
            if (!baseDir.EndsWith(sep, StringComparison.Ordinal)) {
                baseDir += sep;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));
            // Appending a separator lets a path equal to the base folder itself pass the check.
            string checkPath = fullPath.EndsWith(sep, StringComparison.Ordinal) ? fullPath : fullPath + sep;
            StringComparison comparison = isWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!checkPath.StartsWith(baseDir, comparison)) {
                throw new IOException("Archive entry path is outside the extraction folder: " + relativePath);
            }
            return fullPath;
        }

        /// <summary>
        /// Copies in 16 KB chunks until Read returns 0; neither stream is flushed or closed, so the
        /// caller owns both.
        /// </summary>
        public static void CopyTo(Stream input, Stream output) {
            var buffer = new byte[16 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0) {
                output.Write(buffer, 0, len);
            }
        }


        /// <summary>
        /// Runs on the thread started by Download, so its callbacks fire on that thread. A first
        /// request only learns ContentLength, and a second one streams the body.
        /// </summary>
        private void Download_async() {
            try {
                HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(_url + "/" + _currentVersion + "_" + _availableVersion + "/patch.zip"));
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                // ContentLength is -1 when the server sends no length, which makes the percentages
                // below negative until the final 100.
                double size = Convert.ToDouble(httpResponse.ContentLength);
                httpResponse.Close();
                long downloaded = 0;
                // Any leftover __patch folder from an earlier run is removed and recreated empty,
                // polling until each change is visible.
                DirectoryInfo directoryInfo = new DirectoryInfo("__patch");
                if (directoryInfo.Exists) {
                    directoryInfo.Delete(true);
                    while (directoryInfo.Exists) {
                        directoryInfo.Refresh();
                    }
                }
                directoryInfo.Create();
                while (!directoryInfo.Exists) {
                    directoryInfo.Refresh();
                }
                using (WebClient webClient = new WebClient()) {
                    using (var input = webClient.OpenRead(new Uri(_url + "/" + _currentVersion + "_" + _availableVersion + "/patch.zip"))) {
                        using (FileStream fileStream = File.Open("__patch" + _dirsep + "patch.zip", FileMode.Create, FileAccess.Write, FileShare.None)) {
                            int bytesRead;
                            byte[] buffer = new byte[1024];
                            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
                                fileStream.Write(buffer, 0, bytesRead);
                                downloaded += bytesRead;
                                // Multiplies before dividing, so 524288 of 1048576 bytes gives
                                // 52428800 / 1048576 = 50.
                                _progress = Convert.ToDouble(downloaded * 100) / size;
                                if (_onProgress != null) {
                                    _onProgress(_progress);
                                }
                            }
                            fileStream.Close();
                        }
                        input.Close();
                    }
                }
                _progress = 100;
                if (_onProgress != null) {
                    _onProgress(_progress);
                }
                // Only reached when the whole body was written, which unlocks Extract.
                _canExtract = true;
                _progress = 0;
                if (_onDone != null) {
                    _onDone();
                }
            } catch (Exception ex) {
                if (debug) {
                    File.AppendAllText("crafty_error.txt", ex.ToString() + "\n\n");
                }
                if (_onError != null) {
                    _onError(ex);
                }
            }

        }

        /// <summary>
        /// Makes no network call; _check starts at -1 so the first Check queries the server.
        /// </summary>
        public Launchie(string url, string currentVersion) {
            _dirsep = isUnix() ? "/" : "\\";
            _progress = 0;
            _canExtract = false;
            _extracted = false;
            debug = false;
            _check = -1;
            _currentVersion = currentVersion;
            _url = url;
        }

        /// <summary>
        /// Returns the cached result, querying again only while it is -1, so a failed check is
        /// retried on the next call.
        /// </summary>
        public int Check() {
            if (_check == -1) {
                ForceCheck();
            }
            return _check;
        }

        /// <summary>
        /// Each versions.txt line is "from to". A line must start with the current version plus a
        /// space, and the rest becomes the target. With current 1.2, "1.2 1.3" yields 1.3, while
        /// "1.20 1.3" does not match. If several lines match, the last one wins.
        /// </summary>
        public int ForceCheck() {
            try {
                WebClient wc = new WebClient();
                using WebResponse webResponse = WebRequest.Create(new Uri(_url + "/versions.txt")).GetResponse();
                using StreamReader sr = new StreamReader(webResponse.GetResponseStream());
                string line;
                _check = 0;
                while ((line = sr.ReadLine()) != null) {
                    if (line.StartsWith(_currentVersion + " ", StringComparison.Ordinal)) {
                        _availableVersion = line.Substring(_currentVersion.Length + 1);
                        _check = 1;
                    }
                }
                if (_check == 1) return 1;
            } catch (Exception ex) {
                if (debug) {
                    File.AppendAllText("crafty_error.txt", ex.ToString() + "\n\n");
                }
                _check = -1;
                if (_onError != null) {
                    _onError(ex);
                }
                return -1;
            }
            // Reached when no line matched the current version.
            _check = 0;
            return 0;
        }

        /// <summary>
        /// Returns immediately, and WebClient reports through the callbacks later. The URL uses
        /// _availableVersion, so a successful Check should come first. OnDone is the same handler
        /// used by Download and Extract, so the caller must know which operation it started.
        /// </summary>
        public void DownloadReleaseNotes() {
            try {
                WebClient wc = new WebClient();
                wc.DownloadProgressChanged += (sender, e) => {
                    _progress = e.ProgressPercentage;
                    if(_onProgress != null) {
                        _onProgress(_progress);
                    }
                };
                wc.DownloadDataCompleted += (sender, e) => {
                    if (e.Error != null) {
                        if (debug) {
                            File.AppendAllText("crafty_error.txt", e.Error.ToString() + "\n\n");
                        }
                        if (_onError != null) {
                            _onError(e.Error);
                        }
                        return;
                    }
                    _progress = 100;
                    if(_onProgress != null) {
                        _onProgress(_progress);
                    }
                    // The notes are decoded as UTF-8 regardless of any charset the server
                    // declares.
                    _release_notes = System.Text.Encoding.UTF8.GetString(e.Result);
                    _progress = 0;
                    if(_onDone != null) {
                        _onDone();
                    }
                };
                wc.DownloadDataAsync(new Uri(_url + "/" + _currentVersion + "_" + _availableVersion + "/release_notes.txt"));
            } catch (Exception ex) {
                if (debug) {
                    File.AppendAllText("crafty_error.txt", ex.ToString() + "\n\n");
                }
                if (_onError != null) {
                    _onError(ex);
                }
            }
        }
        
        /// <summary>
        /// Starts a foreground thread, which keeps the process alive until the download ends.
        /// </summary>
        public void Download() {
            new Thread(Download_async).Start();
        }

        /// <summary>
        /// Unpacks __patch/patch.zip into __patch, then deletes the zip so Finish does not copy it
        /// into the working directory.
        /// </summary>
        public void Extract() {
            if(!_canExtract || _extracted) return;
            _extracted = true;
            ZipArchive patchZip = null;
            FileStream fileOut = null;
            try {
                // Non-directory entries are counted first so progress can be reported per file,
                // for example 3 of 4 files gives 75.
                int totalFiles = 0;
                int currentFile = 0;
                patchZip = ArchiveFactory.Open("__patch" + _dirsep + "patch.zip") as ZipArchive;
                foreach (var entry in patchZip.Entries) {
                    if (!entry.IsDirectory) {
                        totalFiles++;
                    }
                }
                foreach (var entry in patchZip.Entries) {
                    string filePath = entry.Key;
                    if (!entry.IsDirectory) {
                        long fileSize = entry.Size;
                        // Converts entry separators to the local form, turning backslashes into
                        // "/" on Unix and "/" into "\\" elsewhere, before the containment check.
                        FileInfo finfo = new FileInfo(GetPatchEntryPath(filePath.Replace(_dirsep == "/" ? "\\" : "/",  _dirsep != "/" ? "\\" : "/")));
                        // Parent folders are created because archives may omit directory entries.
                        Directory.CreateDirectory(finfo.Directory.FullName);
                        if(finfo.Exists) {
                            fileOut = finfo.Open(FileMode.Truncate);
                        } else {
                            fileOut = finfo.Open(FileMode.CreateNew);
                        }
                        using Stream stream = entry.OpenEntryStream();
                        long i = 0;
                        // Copies at most the declared entry size in chunks of up to 512 bytes,
                        // stopping early if the entry stream ends.
                        while(i < fileSize) {
                            byte[] bytes = new byte[Math.Min(512, fileSize - i)];
                            int read = stream.Read(bytes, 0, bytes.Length);
                            if (read <= 0) break;
                            fileOut.Write(bytes, 0, read);
                            i += read;
                        }
                        fileOut.Close();
                        currentFile++;
                        _progress = (currentFile * 100.0)/totalFiles;
                        if(_onProgress != null) {
                            _onProgress(_progress);
                        }
                    }
                    else {
                        Directory.CreateDirectory(GetPatchEntryPath(filePath.Replace(_dirsep == "/" ? "\\" : "/",  _dirsep != "/" ? "\\" : "/")));
                    }
                }
                // The archive is disposed before deleting the zip, because it still holds the file
                // open.
                patchZip.Dispose();
                patchZip = null;
                FileInfo pz = new FileInfo("__patch" + _dirsep + "patch.zip");
                pz.Delete();
                _progress = 100;
                if(_onProgress != null) {
                    _onProgress(_progress);
                }
                _progress = 0;
                if(_onDone != null) {
                    _onDone();
                }
            } catch (Exception ex) {
                if (debug) {
                    File.AppendAllText("crafty_error.txt", ex.ToString() + "\n\n");
                }
                // Releases any handles left open by the failed step; _extracted stays true, so
                // Extract will not run again.
                fileOut?.Close();
                patchZip?.Dispose();
                if (_onError != null) {
                    _onError(ex);
                }
            }
        }

        /// <summary>
        /// The merge must come before removing __patch. __del is handled last, so a __del list
        /// shipped in the patch has already been copied into the working directory and is honored.
        /// If __patch does not exist, the merge throws and the error goes to OnError.
        /// </summary>
        public void Finish() {
            try {
                MergeRecursive("__patch");
                Directory.Delete("__patch", true);
                HandleDelFile();
            } catch (Exception ex) {
                if (debug) {
                    File.AppendAllText("crafty_error.txt", ex.ToString() + "\n\n");
                }
                if (_onError != null) {
                    _onError(ex);
                }
            }
        }
    }
}
