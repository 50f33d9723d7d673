/*
 * A routed command that also stores the key and modifier combination meant to trigger it.
 */
using System.Windows.Input;

namespace MusicStudio.Classes.Editor
{
    class EditorCommand : RoutedCommand
    {
        public Key Key { get; set; }
        public ModifierKeys ModifierKeys { get; set; }

        public EditorCommand(Key key, ModifierKeys modifiers)
        {
            Key = key;
            ModifierKeys = modifiers;
        }
    }
}
