/*
 * Tests the view wrapper end to end: each test gets two empty temporary files as pages and one 320
 * by 240 settings object placed at 5, 6, all freed or deleted by Dispose. The tests cover how
 * settings reach a new view, showing and sizing, the load history paths, back and forward, calls
 * and events matched by exact name, and that calls after Destroy or Dispose have no effect.
 */
using Coherent.UI.Mobile;
using System;
using System.IO;
using Xunit;

public class ViewTests : IDisposable {
    private readonly string page = Path.GetTempFileName();
    private readonly string otherPage = Path.GetTempFileName();
    private readonly ViewInfo info = new ViewInfo { Width = 320, Height = 240, X = 5, Y = 6 };

    public void Dispose() {
        info.Dispose();
        File.Delete(page);
        File.Delete(otherPage);
    }

    [Fact]
    public void CreatesViewFromSettings() {
        info.IsTransparent = true;
        info.SupportClickThrough = true;
        info.InitialInputState = ViewInputState.Transparent;
        using var view = new View(info, page);
        // A view built from default settings is not transparent and gets an id different from the
        // first view's.
        using var other = new View(new ViewInfo(), page);
        Assert.Equal((320, 240), (view.GetWidth(), view.GetHeight()));
        Assert.True(view.IsTransparent());
        Assert.True(view.SupportsClickThrough());
        Assert.Equal(ViewInputState.Transparent, view.GetInputState());
        // A new view starts hidden with these settings, where ShowImmediately is left at its
        // default.
        Assert.False(view.IsShowing());
        Assert.False(other.IsTransparent());
        Assert.NotEqual(view.GetId(), other.GetId());
    }

    [Fact]
    public void ShowsMovesAndResizes() {
        using var view = new View(info, page);
        view.SetShow(true);
        view.Move(10, 20);
        view.Resize(640, 480);
        Assert.True(view.IsShowing());
        Assert.Equal((640, 480), (view.GetWidth(), view.GetHeight()));
    }

    [Fact]
    public void LoadsExistingPageAndFailsMissingOne() {
        using var view = new View(info, page);
        Assert.True(view.HasLoadedEverything());
        // Loading a path with no file fails: it becomes the requested and the failed path, while
        // the current and last loaded paths stay at the first page.
        string missing = page + ".missing";
        view.Load(missing);
        Assert.False(view.HasLoadedEverything());
        Assert.Equal(missing, view.GetLastRequestedPath());
        Assert.Equal(missing, view.GetLastFailedPath());
        Assert.Equal(page, view.GetLastLoadedPath());
        Assert.Equal(page, view.GetCurentViewPath());
    }

    [Fact]
    public void GoesBackAndForward() {
        using var view = new View(info, page);
        view.Load(otherPage);
        view.GoBack();
        Assert.Equal(page, view.GetCurentViewPath());
        view.GoForward();
        Assert.Equal(otherPage, view.GetCurentViewPath());
    }

    [Fact]
    public void ExecuteScriptFiresTheCallBoundUnderItsName() {
        using var view = new View(info, page);
        string fired = "";
        view.BindCall("start", (Action)(() => fired += "start "));
        view.BindCall("quit", (Action)(() => fired += "quit "));
        view.ExecuteScript("start()");
        // Only the script that calls start() fires it; the bare name does not, and quit never
        // runs.
        view.ExecuteScript("start");
        Assert.Equal("start ", fired);
    }

    [Fact]
    public void TriggerEventFiresItsHandlers() {
        using var view = new View(info, page);
        int fired = 0;
        view.RegisterForEvent("paused", (Action)(() => fired++));
        view.TriggerEvent("paused");
        view.TriggerEvent("resumed");
        Assert.Equal(1, fired);
    }

    [Fact]
    public void CallsAfterDestroyOrDisposeDoNothing() {
        var view = new View(info, page);
        int fired = 0;
        view.BindCall("start", (Action)(() => fired++));
        view.Destroy();
        view.ExecuteScript("start()");
        view.Dispose();
        // A second Dispose is allowed, and after disposal the getters return zero or null instead
        // of throwing.
        view.Dispose();
        view.ExecuteScript("start()");
        view.Load(page);
        Assert.Equal(0, fired);
        Assert.Equal(0, view.GetWidth());
        Assert.Null(view.GetCurentViewPath());
    }

    [Fact]
    public void SetScriptErrorThrows() {
        using var view = new View(info, page);
        Assert.Throws<Exception>(() => view.SetScriptError(ScriptCallErrorType.NoSuchMethod, "no such method"));
    }
}
