/*
 * Declares a converter that is first given the source image width, height, scale and text angle
 * through Setup, then maps OCR positions with offsets to Vision-style point arrays.
 */
using System.Drawing;

namespace QualeZo.Services.AzureTools {
  /// <summary>
  /// Places OCR bounds into Vision bounding box format
  /// </summary>
  public interface INonLatinToVisionOcrCoordinateConverter {
    float SourceImageScale { get; }
    int SourceImageWidth { get; }
    int SourceImageHeight { get; }
    int UniversalOcrTextAngle { get; }
    void Setup(int sourceImageWidth, int sourceImageHeight, int universalOcrTextAngle, float sourceImageScale);
    float GetTargetPageWidth();
    float GetTargetPageHeight();
    PointF[] ConvertToVisionCoordinates(int x, int offsetX, int y, int offsetY);
  }
}
