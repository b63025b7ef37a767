/*
 * Border styles for drawn rectangles; None is 0, so it is the default value.
 */
namespace ObreLix.Models.Drawing;

public enum BorderStyle
{ 
    None,
    StrongDotted,
    Dotted,
    Outline
};
