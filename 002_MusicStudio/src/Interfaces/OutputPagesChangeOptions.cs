/*
 * Flags that combine by bitwise OR; KeepAll is zero, so it sets neither ChangeFolders nor
 * ChangeFilenames.
 */
namespace MusicStudio.Interfaces
{
  using System;
  
  
  [Flags]
  public enum OutputPagesChangeOptions
  {
    KeepAll = 0x0,
    ChangeFolders = 0x1,
    ChangeFilenames = 0x2
  }
}
