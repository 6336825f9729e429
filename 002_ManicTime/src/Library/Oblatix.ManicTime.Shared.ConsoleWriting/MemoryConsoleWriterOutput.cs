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

/// <summary>Keeps console output in memory for a window to show later.</summary>
public class MemoryConsoleWriterOutput
{
    private readonly List<MemoryConsoleWriterEntry> _entries = [];

    public IReadOnlyList<MemoryConsoleWriterEntry> Entries
    {
        get
        {
            lock (_entries)
                return _entries.ToArray();
        }
    }

    public void Write(string entry, ConsoleWriterEntryType entryType = ConsoleWriterEntryType.Normal, ConsoleLineEnding lineEnding = ConsoleLineEnding.NewLine)
    {
        lock (_entries)
            _entries.Add(new MemoryConsoleWriterEntry(entry, lineEnding, entryType));
    }
}
