// Stand-in for the WatchKit plugin (Standard Assets): the screen handler registry, WatchKit.WatchKit,
// and its interfaces. Render asks each handler, in the order added, to add its screens to the renderer.
using System.Collections.Generic;
using WatchKit.Display;

namespace WatchKit
{
    public interface IWatchKitContext
    {
        void AddScreen(WatchScreen screen);
    }

    public interface IWatchKitHandler
    {
        void Process(IWatchKitContext context);
    }

    public interface IWatchKitRenderer
    {
        void RenderScreen(WatchScreen screen);
    }

    public static class WatchKit
    {
        static readonly List<IWatchKitHandler> handlers = new List<IWatchKitHandler>();

        public static void Add(IWatchKitHandler handler) => handlers.Add(handler);

        public static void Clear() => handlers.Clear();

        public static void Render(IWatchKitRenderer renderer)
        {
            var context = new RenderContext(renderer);
            foreach (var handler in handlers.ToArray()) handler.Process(context);
        }

        sealed class RenderContext : IWatchKitContext
        {
            readonly IWatchKitRenderer renderer;
            public RenderContext(IWatchKitRenderer renderer) { this.renderer = renderer; }
            public void AddScreen(WatchScreen screen) => renderer.RenderScreen(screen);
        }
    }
}
