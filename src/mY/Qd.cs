// Placeholder for the obfuscator's missing string decoder: returns no hidden text
namespace mY { static class Qd { internal static string QZf(int id) => string.Empty; } }
