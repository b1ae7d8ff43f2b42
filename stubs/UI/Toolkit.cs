// Stand-in for the host framework's UI toolkit (not this product's code): images, colours,
// grid geometry and a file dialog that answers from a queue the host fills.
using System;
using System.Collections.Generic;
using System.IO;
using Melmedex.UI.Toolkit.Drawing;

namespace Melmedex.UI.Toolkit.Drawing
{
    /// <summary>A named colour.</summary>
    public sealed class Color
    {
        public Color(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }

    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
        public static Point Truncate(PointF point) => new Point((int)point.X, (int)point.Y);
    }

    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }
        public float Right => X + Width;
        public float Bottom => Y + Height;
    }
}

namespace Melmedex.UI.Toolkit
{
    /// <summary>An image loaded from a file.</summary>
    public class Image
    {
        public Image(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }
    }

    /// <summary>Images by name (file name without extension).</summary>
    public class ImageLibrary
    {
        private readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        public void AddImagesFromDirectory(string directory)
        {
            foreach (string file in Directory.GetFiles(directory))
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(file);
                images[name] = new Image(name, System.IO.Path.GetFullPath(file));
            }
        }

        /// <summary>The image of that name, or null when none was loaded.</summary>
        public Image this[string name] => images.TryGetValue(name, out Image image) ? image : null;
    }

    public static class Palette
    {
        public static readonly Color Black = new Color("Black");
        public static readonly Color Red = new Color("Red");
    }

    public enum GridViewAutoSizeMode
    {
        None,
        Column,
        Columns = Column,
        Fill
    }

    /// <summary>A grid cell's place on the grid.</summary>
    public class GridViewCell
    {
        public GridViewCell(RectangleF bounds) { Bounds = bounds; }
        public RectangleF Bounds { get; }
    }

    /// <summary>A grid cell that shows an edit button.</summary>
    public class GridViewButtonCell : GridViewCell
    {
        public GridViewButtonCell(RectangleF bounds) : base(bounds) { }
    }

    /// <summary>The grid of a table view: cells are 100 x 20; the grid is not scrolled and sits at the screen origin.</summary>
    public class GridView
    {
        public const float CellWidth = 100f;
        public const float CellHeight = 20f;

        public RectangleF GetCellBounds(int row, int column) => new RectangleF(column * CellWidth, row * CellHeight, CellWidth, CellHeight);

        public PointF PointFromWorld(PointF point) => point;

        public Point PointToGlobal(Point point) => point;
    }

    public class Window
    {
    }

    public enum DialogResult
    {
        OK,
        Cancel
    }

    /// <summary>
    /// File dialogs answer from a queue the host fills with Enqueue: each answer is the paths picked;
    /// an empty answer (or none queued) is a cancel.
    /// </summary>
    public static class FileDialog
    {
        private static readonly Queue<string[]> answers = new Queue<string[]>();

        /// <summary>The filter of the last dialog shown.</summary>
        public static string LastFilter { get; private set; }

        public static void Enqueue(params string[] paths) => answers.Enqueue(paths);

        /// <summary>Drops the queued answers and the last dialog's details.</summary>
        public static void Reset()
        {
            answers.Clear();
            LastFilter = null;
        }

        public static DialogResult ShowOpenFilesDialog(Window parent, string directory, string filter, int filterIndex,
            out string[] filePaths, out int filterIndexOut, string title, string fileName)
        {
            LastFilter = filter;
            filePaths = answers.Count > 0 ? answers.Dequeue() : new string[0];
            filterIndexOut = filterIndex;
            return filePaths.Length > 0 ? DialogResult.OK : DialogResult.Cancel;
        }

        public static DialogResult ShowOpenDialog(Window parent, string directory, string filter, int filterIndex,
            out string filePath, out int filterIndexOut)
        {
            DialogResult result = ShowOpenFilesDialog(parent, directory, filter, filterIndex, out string[] filePaths, out filterIndexOut, null, null);
            filePath = result == DialogResult.OK ? filePaths[0] : string.Empty;
            return result;
        }
    }
}
