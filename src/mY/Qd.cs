// Placeholder for the obfuscator's string decoder that src/UJ/Xl2SerialCommands.cs calls. The
// decoder and its hidden texts are not part of this source: QZf returns an empty string for every
// id and decodes nothing, so the file compiles and the flows that need a hidden text end in their
// own error message.
namespace mY
{
    internal static class Qd
    {
        internal static string QZf(int id)
        {
            return string.Empty;
        }
    }
}
