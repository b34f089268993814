// Example: a game's part with one HTML view over it.
// Usage: dotnet run -- <first page> <second page>
using Coherent.UI.Mobile;
using System;

// The view is created from these settings, and the settings object is disposed only at the end,
// after the view; the first print reads the same values back from the view.
var info = new ViewInfo {
    Width = 800, Height = 600, X = 10, Y = 20,
    IsTransparent = true, SupportClickThrough = true, InitialInputState = ViewInputState.TakeAll
};
var view = new View(info, args[0]);
Console.WriteLine($"created view {view.GetId()}: {view.GetWidth()}x{view.GetHeight()}, transparent {view.IsTransparent()}, click-through {view.SupportsClickThrough()}, input {view.GetInputState()}");
Console.WriteLine($"loaded {view.GetLastLoadedPath()}: {view.HasLoadedEverything()}");

// The handler takes no parameters because native code calls back with only an id, and the handler
// is invoked with no arguments.
view.BindCall("startGame", (Action)(() => Console.WriteLine("bound call startGame fired")));
view.RegisterForEvent("paused", (Action)(() => Console.WriteLine("event paused fired")));
// A script that calls the bound name fires the handler bound under it, and triggering an event
// fires the handlers registered under that event's name.
view.ExecuteScript("startGame()");
view.TriggerEvent("paused");

view.SetShow(true);
view.Move(100, 50);
view.Resize(1024, 768);
Console.WriteLine($"showing {view.IsShowing()}, size {view.GetWidth()}x{view.GetHeight()}");

view.Load(args[1]);
Console.WriteLine($"load {view.GetLastRequestedPath()}: {view.HasLoadedEverything()}, current {view.GetCurentViewPath()}, last failed {view.GetLastFailedPath()}");
view.GoBack();
Console.WriteLine($"back: {view.GetCurentViewPath()}");
view.GoForward();
Console.WriteLine($"forward: {view.GetCurentViewPath()}");

view.SetInputState(ViewInputState.TakeNone);
Console.WriteLine($"input state {view.GetInputState()}");

using (var error = new ViewError { ErrorCode = ViewErrorType.LoadFailed, Error = "page failed to load" }) {
    Console.WriteLine($"error {error.ErrorCode}: {error.Error}");
}

view.Destroy();
view.Dispose();
info.Dispose();
Console.WriteLine("view destroyed and disposed");
