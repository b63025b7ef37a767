/*
 * Internal marker for a left or right side.
 */
namespace QualeZo.Utils {
  enum Position {
    LEFT,
    RIGHT
  }
}
