/*
 * Two-value status; Checking is the zero default of State.
 */
namespace TordeZo.BuildingAcoustics
{
    public enum State { Checking, Checked }
}
