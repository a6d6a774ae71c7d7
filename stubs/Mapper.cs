// Stand-in for the Mapper sprite-packing library (outside code that no package registry serves).
// Written from Styler's callers only: it packs the images of one sprite without overlap, tries
// several canvas widths and returns the layout of smallest area.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Mapper
{
    public interface IImageInfo
    {
        int Width { get; }
        int Height { get; }
    }

    public interface IMappedImageInfo
    {
        int X { get; }
        int Y { get; }
        IImageInfo ImageInfo { get; }
    }

    public interface ISprite
    {
        int Width { get; }
        int Height { get; }
        int Area { get; }
        IEnumerable<IMappedImageInfo> MappedImages { get; }
        void AddMappedImage(IMappedImageInfo imageLocation);
    }

    public class MappedImageInfo : IMappedImageInfo
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public IImageInfo ImageInfo { get; private set; }

        public MappedImageInfo(int x, int y, IImageInfo imageInfo)
        {
            X = x;
            Y = y;
            ImageInfo = imageInfo;
        }
    }

    public interface ICanvas
    {
        void SetCanvasWidth(int width);
        Point AddRectangle(int width, int height);
    }

    // Places each rectangle at the highest, then leftmost, free corner within the width.
    public class Canvas : ICanvas
    {
        int _width;
        List<Rectangle> _used = new List<Rectangle>();

        public void SetCanvasWidth(int width)
        {
            _width = width;
            _used.Clear();
        }

        public Point AddRectangle(int width, int height)
        {
            List<Point> corners = new List<Point> { new Point(0, 0) };
            foreach (Rectangle r in _used)
            {
                corners.Add(new Point(r.Right, r.Top));
                corners.Add(new Point(r.Left, r.Bottom));
                corners.Add(new Point(0, r.Bottom));
            }
            foreach (Point p in corners.OrderBy(c => c.Y).ThenBy(c => c.X))
            {
                Rectangle place = new Rectangle(p, new Size(width, height));
                if (place.Right <= _width && !_used.Any(u => u.IntersectsWith(place)))
                {
                    _used.Add(place);
                    return p;
                }
            }
            return Point.Empty; // not reached: (0, lowest bottom) is always free
        }
    }

    public interface IMapper<S> where S : ISprite
    {
        S Mapping(IEnumerable<IImageInfo> images);
    }

    public class MapperOptimalEfficiency<S> : IMapper<S> where S : class, ISprite, new()
    {
        ICanvas _canvas;

        public MapperOptimalEfficiency(ICanvas canvas)
        {
            _canvas = canvas;
        }

        // Tries the widths of one column, one row and every row start between, keeps the smallest area.
        public S Mapping(IEnumerable<IImageInfo> images)
        {
            List<IImageInfo> infos = images.OrderByDescending(i => i.Height).ThenByDescending(i => i.Width).ToList();
            int widest = infos.Max(i => i.Width);
            S best = null;
            int row = 0;
            foreach (IImageInfo info in infos)
            {
                row += info.Width;
                _canvas.SetCanvasWidth(System.Math.Max(widest, row));
                S sprite = new S();
                foreach (IImageInfo i in infos)
                {
                    Point p = _canvas.AddRectangle(i.Width, i.Height);
                    sprite.AddMappedImage(new MappedImageInfo(p.X, p.Y, i));
                }
                if (best == null || sprite.Area < best.Area) best = sprite;
            }
            return best;
        }
    }
}
