/*
 * Holds two fixed port numbers, named for the command port and the trigger port.
 */
namespace SOLSALOR
{
    public static class Globals
    {
        public const ushort CE_CMD_PORT = 41414;
        public const ushort WR_TRIGGER_PORT = 49253;
    }
}
