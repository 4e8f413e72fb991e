// Stand-in for PowerPoint's automation library (Microsoft.Office.Interop.PowerPoint): the shapes of
// a slide's shape tree, with a clipboard shared by the whole process.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Shapes : IEnumerable
    {
        private readonly List<Shape> _shapes = new List<Shape>();

        internal Shapes(IEnumerable<Shape> shapes)
        {
            foreach (var shape in shapes) Add(shape);
        }

        public int Count => _shapes.Count;

        /// <summary>
        /// 1-based.
        /// </summary>
        public Shape this[int index] => _shapes[index - 1];

        public ShapeRange Range() => new ShapeRange(_shapes.ToArray());

        /// <summary>
        /// Adds copies of the shapes on the clipboard.
        /// </summary>
        public ShapeRange Paste() => new ShapeRange(ShapeRange.Clipboard.Select(o => Add(o.Clone())).ToArray());

        private Shape Add(Shape shape)
        {
            shape.Owner = this;
            _shapes.Add(shape);
            return shape;
        }

        internal void Remove(Shape shape)
        {
            _shapes.Remove(shape);
        }

        public IEnumerator GetEnumerator() => _shapes.GetEnumerator();
    }

    public class ShapeRange
    {
        internal static Shape[] Clipboard = new Shape[0];
        private readonly Shape[] _shapes;

        internal ShapeRange(Shape[] shapes)
        {
            _shapes = shapes;
        }

        public void Copy()
        {
            Clipboard = _shapes.Select(o => o.Clone()).ToArray();
        }
    }

    public class Shape
    {
        private static readonly Dictionary<string, MsoShapeType> Kinds = new Dictionary<string, MsoShapeType>
        {
            {"sp", MsoShapeType.msoAutoShape},
            {"pic", MsoShapeType.msoPicture},
            {"grpSp", MsoShapeType.msoGroup},
            {"cxnSp", MsoShapeType.msoLine},
            {"graphicFrame", MsoShapeType.msoChart},
        };

        private static readonly Dictionary<string, PpPlaceholderType> PlaceholderKinds = new Dictionary<string, PpPlaceholderType>
        {
            {"title", PpPlaceholderType.ppPlaceholderTitle},
            {"ctrTitle", PpPlaceholderType.ppPlaceholderCenterTitle},
            {"subTitle", PpPlaceholderType.ppPlaceholderSubtitle},
            {"body", PpPlaceholderType.ppPlaceholderBody},
        };

        internal Shapes Owner;

        public MsoShapeType Type { get; }
        public PlaceholderFormat PlaceholderFormat { get; }
        public TextFrame TextFrame { get; } = new TextFrame();
        /// <summary>
        /// A shape that is not a group gets an empty collection here, where Office throws.
        /// </summary>
        public Shapes GroupItems { get; private set; } = new Shapes(Enumerable.Empty<Shape>());

        /// <summary>
        /// Every non-group shape reads as msoShapeNotPrimitive here, while Office reports each
        /// autoshape's own type, such as msoShapeRectangle.
        /// </summary>
        public MsoAutoShapeType AutoShapeType
            => Type == MsoShapeType.msoGroup ? MsoAutoShapeType.msoShapeMixed : MsoAutoShapeType.msoShapeNotPrimitive;

        internal Shape(MsoShapeType type, PlaceholderFormat placeholderFormat)
        {
            Type = type;
            PlaceholderFormat = placeholderFormat;
        }

        public void Delete()
        {
            Owner.Remove(this);
        }

        internal Shape Clone()
        {
            var shape = new Shape(Type, PlaceholderFormat) {GroupItems = new Shapes(GroupItems.Cast<Shape>().Select(o => o.Clone()))};
            shape.TextFrame.TextRange.Text = TextFrame.TextRange.Text;
            return shape;
        }

        /// <summary>
        /// The shapes of a shape tree or group; a text's paragraphs are joined with "\r".
        /// </summary>
        internal static IEnumerable<Shape> Read(XElement tree)
        {
            return (tree?.Elements() ?? Enumerable.Empty<XElement>())
                .Where(o => o.Name.Namespace == Ooxml.P && Kinds.ContainsKey(o.Name.LocalName))
                .Select(o =>
                {
                    var kind = o.Name.LocalName;
                    var placeholder = o.Elements().FirstOrDefault()?.Element(Ooxml.P + "nvPr")?.Element(Ooxml.P + "ph");
                    PpPlaceholderType placeholderType;
                    // Placeholder types outside the table, such as dates or slide numbers, become
                    // ppPlaceholderObject here, unlike Office, which keeps their own types.
                    var shape = placeholder != null
                        ? new Shape(MsoShapeType.msoPlaceholder, new PlaceholderFormat(
                            PlaceholderKinds.TryGetValue((string) placeholder.Attribute("type") ?? "obj", out placeholderType)
                                ? placeholderType : PpPlaceholderType.ppPlaceholderObject))
                        : new Shape((bool?) o.Element(Ooxml.P + "nvSpPr")?.Element(Ooxml.P + "cNvSpPr")?.Attribute("txBox") == true ? MsoShapeType.msoTextBox
                            : kind == "graphicFrame" && o.Descendants(Ooxml.A + "tbl").Any() ? MsoShapeType.msoTable
                            : Kinds[kind], null);
                    shape.TextFrame.TextRange.Text = string.Join("\r", (o.Element(Ooxml.P + "txBody")?.Elements(Ooxml.A + "p") ?? Enumerable.Empty<XElement>())
                        .Select(p => string.Concat(p.Descendants(Ooxml.A + "t").Select(t => t.Value))));
                    if (kind == "grpSp") shape.GroupItems = new Shapes(Read(o));
                    return shape;
                })
                .ToList();
        }
    }

    public class PlaceholderFormat
    {
        public PpPlaceholderType Type { get; }

        internal PlaceholderFormat(PpPlaceholderType type)
        {
            Type = type;
        }
    }

    public class TextFrame
    {
        public TextRange TextRange { get; } = new TextRange();
    }

    public class TextRange
    {
        public string Text { get; set; } = string.Empty;
    }
}
