/*
 * Horizontal alignment choices for placing content: left, centered, or right.
 */
namespace Fast;

public enum HAlign { Left, Center, Right }
