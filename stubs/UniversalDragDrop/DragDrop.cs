// Stand-in for the UniversalDragDrop plug-in: files dropped on the window (the start's "drop"
// command) reach the handler given to onDrop; a later onDrop replaces it.
using System;

namespace UniversalDragDrop
{
    public static class DragDrop
    {
        static Action<string[]> handler;

        public static void onDrop(Action<string[]> callback) { handler = callback; }

        /// <summary>The window received these files.</summary>
        public static void Drop(string[] paths) { handler?.Invoke(paths); }
    }
}
