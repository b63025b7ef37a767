using System.Drawing;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Shapes;
using DevExpress.Pdf;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Draws highlights, underlines, text and tickmarks on statement pages.
    /// </summary>
    public interface IStatementPageDrawer
    {
        /// <summary>
        /// Starts a drawing pass; the draw calls that follow belong to this session.
        /// </summary>
        void StartSession();
        /// <summary>
        /// The call to handle all coordinate transformation.   
        /// </summary>
        void SetPageOnICoordinateConverter(PdfPage page);

        /// <summary>
        /// Draws a dotted , lightning symbolizing underline for a index value.
        /// </summary>
        /// <param name="colorBrush">Desired color for the drawed graphic.</param>
        /// <param name="lineHeight">LineHeight that's being used for the drawed graphic.</param>
        /// <param name="pageNumber">The number of the page that shall be drawed.</param>
        /// <param name="x1">The x coordinate of the lower left point of the graphic that needs to be drawed.</param>
        /// <param name="y1">The y coordinate of the lower left point of the graphic that needs to be drawed.</param>
        /// <param name="x2">The x coordinate of the lower right point of the graphic that needs to be drawed.</param>
        /// <param name="y2">The y coordinate of the lower right point of the graphic that needs to be drawed.</param>
        /// <param name="angle">The angle with which the page has been rotated. 0, 90, 180 or 270 are the possible values.</param>
        void DrawUnderline(Color colorBrush, float lineHeight, int pageNumber, float x1, float y1, float x2, float y2, int angle);

        /// <summary>
        /// Draws a rectangle with a dotted border on a page.
        /// </summary>
        /// <param name="pageNumber">The number of the page that shall be drawed.</param>
        /// <param name="x1">The upper left point x coordinate of the rectangle.</param>
        /// <param name="y1">The upper left point y coordinate of the rectangle.</param>
        /// <param name="x2">The lower right point x coordinate of the rectangle.</param>
        /// <param name="y2">The lower right point y coordinate of the rectangle.</param>
        /// <param name="borderStyle">Which border style the rectangle will have (None,Dotted,Strong or Outline)</param>
        void DrawRectangle(int pageNumber, float x1, float y1, float x2, float y2, BorderStyle borderStyle);

        /// <summary>
        /// Draws a filled rectangle on a page.
        /// </summary>
        /// <param name="fillColor">Desired color for the drawed rectangle.</param>
        /// <param name="pageNumber">The number of the page that shall be drawed.</param>
        /// <param name="x1">The upper left point x coordinate of the rectangle.</param>
        /// <param name="y1">The upper left point y coordinate of the rectangle.</param>
        /// <param name="x2">The lower right point x coordinate of the rectangle.</param>
        /// <param name="y2">The lower right point y coordinate of the rectangle.</param>
        void FillRectangle(Color fillColor, int pageNumber, double x1, double y1, double x2, double y2);

        /// <summary>
        /// Draws text on the pdf page.
        /// </summary>
        /// <param name="color">The color of the text on the page.</param>
        /// <param name="font">The font of the text on the page.</param>
        /// <param name="pageNumber">The number of the page that shall be drawed.</param>
        /// <param name="x1">The upper left point x coordinate of the rectangle that is used for the text .</param>
        /// <param name="y1">The upper left point y coordinate of the rectangle that is used for the text.</param>
        /// <param name="x2">The lower right point x coordinate of the rectangle that is used for the text.</param>
        /// <param name="y2">The lower right point y coordinate of the rectangle that is used for the text.</param>
        /// <param name="text">The text that shall be drawed.</param>
        void DrawText(Color color, Font font, int pageNumber, double x1, double y1, double x2, double y2, string text);

        /// <summary>
        /// Draws a border with a color around a given rectangle and also draws the rectangle with a given fill color.
        /// </summary>
        /// <param name="pageNumber">The number of the page that shall be drawed.</param>
        /// <param name="x1">The upper left point x coordinate of the rectangle.</param>
        /// <param name="y1">The upper left point y coordinate of the rectangle.</param>
        /// <param name="x2">The lower right point x coordinate of the rectangle.</param>
        /// <param name="y2">The lower right point y coordinate of the rectangle.</param>
        /// <param name="penColor">The color of the border around the given rectangle.</param>
        /// <param name="fillColor">The color of the rectangle that shall be drawed.</param>
        void DrawSelectionRectangle(int pageNumber, float x1, float y1, float x2, float y2, Color penColor, Color fillColor);

        /// <summary>
        /// Draws a grouped tickmark on the given page.
        /// </summary>
        /// <param name="statementGroupedTickmark">The grouped tickmarks that shall be drawed.</param>
        void DrawGroupedTickmark(StatementGroupedTickmark statementGroupedTickmark);

        /// <summary>
        /// Draws a tickmark on the given page.
        /// </summary>
        /// <param name="statementTickmark">The tickmark that shall be drawed.</param>
        void DrawTickmark(StatementTickmark statementTickmark);
    }
}
