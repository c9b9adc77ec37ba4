/*
 * Vertical alignment choices for placing content: top, centered, or bottom.
 */
namespace Fast;

public enum VAlign { Top, Center, Bottom }
