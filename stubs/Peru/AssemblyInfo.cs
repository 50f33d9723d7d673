// Replacement for the maker's base framework (Peru): assembly attributes.
using System.Runtime.CompilerServices;

// Peru.String stays internal so it cannot clash with System.String in the program's files;
// Playlist.Interop is the one assembly that uses it.
[assembly: InternalsVisibleTo("Playlist.Interop")]
