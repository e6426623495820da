/*
 * Four directions stored as a byte, in the order UP, DOWN, LEFT, RIGHT.
 */
namespace Pathfinding {
    public enum Direction : byte {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }
}
