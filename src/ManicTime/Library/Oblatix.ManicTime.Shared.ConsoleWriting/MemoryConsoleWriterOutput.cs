namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public enum ConsoleLineEnding
{
    None,
    NewLine
}

public enum ConsoleWriterEntryType
{
    Normal,
    Warning,
    Success,
    Error
}

public class MemoryConsoleWriterEntry(string entry, ConsoleLineEnding lineEnding, ConsoleWriterEntryType entryType)
{
    public string Entry { get; } = entry;

    public ConsoleLineEnding LineEnding { get; } = lineEnding;

    public ConsoleWriterEntryType EntryType { get; } = entryType;
}

/// <summary>Console output kept in memory for the console window; nothing in this client writes console output.</summary>
public class MemoryConsoleWriterOutput
{
    public IReadOnlyList<MemoryConsoleWriterEntry> Entries { get; } = [];
}
