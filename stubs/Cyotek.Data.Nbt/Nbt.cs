// Replacement for the unserved Cyotek.Data.Nbt package: writes uncompressed, big-endian NBT
// (compound, list, string and byte tags), as Minecraft reads servers.dat.
using System.Buffers.Binary;
using System.Text;

namespace Cyotek.Data.Nbt;

public abstract class Tag
{
    protected Tag(string name)
    {
        Name = name;
    }

    public string Name { get; }
    internal abstract byte Type { get; }
    internal abstract void WritePayload(Stream stream);

    internal void Write(Stream stream)
    {
        stream.WriteByte(Type);
        WriteString(stream, Name);
        WritePayload(stream);
    }

    internal static void WriteString(Stream stream, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        Span<byte> length = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(length, (ushort)bytes.Length);
        stream.Write(length);
        stream.Write(bytes);
    }
}

public class TagCollection : List<Tag>
{
    public void Add(string name, string value) => Add(new TagString(name, value));
    public void Add(string name, bool value) => Add(new TagByte(name, (byte)(value ? 1 : 0)));
}

public class TagString(string name, string value) : Tag(name)
{
    public string Value { get; } = value;
    internal override byte Type => 8;
    internal override void WritePayload(Stream stream) => WriteString(stream, Value);
}

public class TagByte(string name, byte value) : Tag(name)
{
    public byte Value { get; } = value;
    internal override byte Type => 1;
    internal override void WritePayload(Stream stream) => stream.WriteByte(Value);
}

public class TagCompound(string name = "") : Tag(name)
{
    public TagCollection Value { get; } = new();
    internal override byte Type => 10;

    internal override void WritePayload(Stream stream)
    {
        foreach (var tag in Value)
            tag.Write(stream);
        stream.WriteByte(0);
    }
}

public class TagList(string name) : Tag(name)
{
    public TagCollection Value { get; } = new();
    internal override byte Type => 9;

    internal override void WritePayload(Stream stream)
    {
        stream.WriteByte(Value.Count == 0 ? (byte)0 : Value[0].Type);
        Span<byte> count = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(count, Value.Count);
        stream.Write(count);
        foreach (var tag in Value)
            tag.WritePayload(stream);
    }
}

public class NbtDocument
{
    public TagCompound DocumentRoot { get; } = new();

    public void Save(Stream stream) => DocumentRoot.Write(stream);
}
