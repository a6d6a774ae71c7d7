/*
 * Holds a sprite whose size grows as placed images are added, a bitmap wrapper that reports its
 * size, and plain classes laid out for XML serialization that describe a bitmap font, a style's
 * file names, a program's handler table and collections of resources. The serializable classes
 * mostly have parameterless constructors that set defaults, which XmlSerializer then overwrites
 * with any attributes and elements it finds. Most resource collections keep their items in one
 * inherited data array and expose it under a per-type element name. func builds a tooltip text and
 * regex patterns from a name and an argument list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mapper;

/// <summary>
/// Width and height start at zero and only grow, so they cover every added image measured from
/// origin 0,0 rather than from the smallest X or Y.
/// </summary>
public class Sprite : ISprite
{
    private List<IMappedImageInfo> _mappedImages;
    private int _width;
    private int _height;

    public IEnumerable<IMappedImageInfo> MappedImages { get { return _mappedImages; } }
    public int Width { get { return _width; } }
    public int Height { get { return _height; } }
    /// <summary>
    /// Computed on each read, so it follows the bounds after every AddMappedImage.
    /// </summary>
    public int Area { get { return _width * _height; } }
    
    public Sprite() {
        _mappedImages = new List<IMappedImageInfo>();
        _width        = 0;
        _height       = 0;
    }

    /// <summary>
    /// Duplicates are not checked, so an image added twice is listed twice. Example: with bounds
    /// 30x35, adding a 8x8 image at (0,40) gives bottom 48 and right 8, so the size becomes 30x48.
    /// </summary>
    public void AddMappedImage(IMappedImageInfo imageLocation) {
        _mappedImages.Add(imageLocation);
        IImageInfo info = imageLocation.ImageInfo;
        int bottom      = imageLocation.Y + info.Height;
        int right       = imageLocation.X + info.Width;
        if (_height < bottom) _height = bottom;
        if (_width  < right)  _width = right;
    }
}

public class ImageInfo : IImageInfo
{
    public Bitmap bitmap;
    public int idx;

    /// <summary>
    /// Both sizes are read from bitmap on each call, so bitmap must be set before they are used.
    /// </summary>
    public int Width { get { return bitmap.Width; } }
    public int Height { get { return bitmap.Height; } }

    public ImageInfo(Bitmap b, int i) {
        bitmap = b;
        idx    = i;
    }
}

namespace Styler
{
/* Устройство шрифтов */
public class font
{
    public Info    info;
    public Common  common;
    public Pages   pages;
    public Chars   chars;
    public Kernings kernings;
    /// <summary>
    /// Every section is created up front so a new font serializes with all of its child elements.
    /// </summary>
    public font() {info=new Info(); common=new Common(); pages=new Pages(); chars=new Chars(); kernings=new Kernings();}
}
public class Info
{
    [System.Xml.Serialization.XmlAttribute]public string face;
    [System.Xml.Serialization.XmlAttribute]public int size;
    [System.Xml.Serialization.XmlAttribute]public int bold;
    [System.Xml.Serialization.XmlAttribute]public int italic;
    [System.Xml.Serialization.XmlAttribute]public string charset;
    [System.Xml.Serialization.XmlAttribute]public int unicode;
    [System.Xml.Serialization.XmlAttribute]public int stretchH;
    [System.Xml.Serialization.XmlAttribute]public int smooth;
    [System.Xml.Serialization.XmlAttribute]public int aa;
    /// <summary>
    /// Padding and spacing are kept as the raw comma-separated attribute text, and the int[]
    /// properties below parse it.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("padding")]public string _padding;
    [System.Xml.Serialization.XmlAttribute("spacing")]public string _spacing;
    [System.Xml.Serialization.XmlAttribute]public int outline;
    
    /// <summary>
    /// Parses on every read: "1,2,3,4" gives {1,2,3,4}. An unset (null) attribute, an empty string
    /// or a non-numeric piece throws. XmlIgnore keeps the parsed form out of the XML.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]public int[] padding{get{string[] s=_padding.Split(',');return s.Select(n=>int.Parse(n)).ToArray();}}
    [System.Xml.Serialization.XmlIgnore]public int[] spacing{get{string[] s=_spacing.Split(',');return s.Select(n=>int.Parse(n)).ToArray();}}
    /// <summary>
    /// Attributes missing from the XML keep these constructor values after deserialization.
    /// </summary>
    public Info(){charset="RUSSIAN";unicode=0;}
}
public class Common
{
    [System.Xml.Serialization.XmlAttribute]public int lineHeight;
    /// <summary>
    /// The field needs another name because base is a C# keyword, while the XML attribute stays
    /// "base".
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("base")]public int _base;
    [System.Xml.Serialization.XmlAttribute]public int scaleW;
    [System.Xml.Serialization.XmlAttribute]public int scaleH;
    [System.Xml.Serialization.XmlAttribute]public int pages;
    [System.Xml.Serialization.XmlAttribute]public int packed;
    [System.Xml.Serialization.XmlAttribute]public int alphaChnl;
    [System.Xml.Serialization.XmlAttribute]public int redChnl;
    [System.Xml.Serialization.XmlAttribute]public int greenChnl;
    [System.Xml.Serialization.XmlAttribute]public int blueChnl;
    public Common(){pages=0;}
}
public class Pages
{
    /// <summary>
    /// XmlElement on an array writes each page as a repeated &lt;page&gt; child directly inside
    /// &lt;pages&gt;, with no wrapper element.
    /// </summary>
    [System.Xml.Serialization.XmlElement]
    public Page[] page;
    public Pages() { }
}
public class Page
{
    [System.Xml.Serialization.XmlAttribute]public int id;
    [System.Xml.Serialization.XmlAttribute]public string file;
    public Page(){}
}
public class Chars
{
    /// <summary>
    /// count is a separate attribute and nothing here keeps it equal to the length of chr.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]public int count;
    /// <summary>
    /// Glyphs appear as repeated &lt;char&gt; elements; the field cannot be named char because that
    /// is a keyword.
    /// </summary>
    [System.Xml.Serialization.XmlElement(ElementName="char")]
    public Chr[] chr;
    public Chars(){}
}
public class Chr
{
    [System.Xml.Serialization.XmlAttribute]public int id;
    [System.Xml.Serialization.XmlAttribute]public int x;
    [System.Xml.Serialization.XmlAttribute]public int y;
    [System.Xml.Serialization.XmlAttribute]public int width;
    [System.Xml.Serialization.XmlAttribute]public int height;
    [System.Xml.Serialization.XmlAttribute]public int xoffset;
    [System.Xml.Serialization.XmlAttribute]public int yoffset;
    [System.Xml.Serialization.XmlAttribute]public int xadvance;
    [System.Xml.Serialization.XmlAttribute]public int page;
    [System.Xml.Serialization.XmlAttribute]public int chnl;
    public Chr(){}
}
public class Kernings
{
    [System.Xml.Serialization.XmlAttribute]public int count;
    [System.Xml.Serialization.XmlElement]
    public Kerning[] kerning;
    public Kernings(){count=0;}
}
public class Kerning
{
    [System.Xml.Serialization.XmlAttribute]public int first;
    [System.Xml.Serialization.XmlAttribute]public int second;
    [System.Xml.Serialization.XmlAttribute]public int amount;
    public Kerning(){}
}
public class func
{
    public string name;
    public List<string> args;
    public string clarif;
    /// <summary>
    /// Joins the arguments with ", " inside parentheses after the name, then adds a new line and
    /// clarif with {0}, {1}... replaced by the arguments. Example: name "f", args ["x","y"], clarif
    /// "sets {0} to {1}" gives "f(x, y)", a new line, then "sets x to y". A placeholder index past
    /// the argument count throws FormatException.
    /// </summary>
    public string get_fullTip()
    {
        string s=name;
        s+="(";
        int i=0;
        // i is advanced before the check, so a separator follows every argument except the last.
        while(i<args.Count){s+=args[i++];if(i!=args.Count){s+=", ";}}
        s+=")"+Environment.NewLine+String.Format(clarif, args.ToArray());
        return s;
    }
    public string get_name_regex()
    {
        // Matches the name at a word boundary followed by optional whitespace and "(". The name
        // goes into the pattern unescaped, so any regex characters in it act as pattern syntax.
        return "\\b"+name+"\\s*\\(";
    }
    /// <summary>
    /// Adds one greedy capturing group per argument, separated by commas, then ")" with optional
    /// whitespace and ";". Example: "f" with two arguments gives \bf\s*\((.*),(.*)\)\s*; and with
    /// none gives \bf\s*\(\)\s*;.
    /// </summary>
    public string get_full_regex()
    {
        string s=get_name_regex();
        int i=args.Count;
        // i-- > 0 runs args.Count times, and i is 0 on the last pass, so no comma follows the
        // final group.
        while(i-->0){s+="(.*)";if(i!=0){s+=",";}}
        s+="\\)\\s*;";
        return s;
    }
}
/*   Устройство стилей    */
public class style
{
    [System.Xml.Serialization.XmlAttribute]
    public string resources;
    [System.Xml.Serialization.XmlAttribute]
    public string program;
    public style()
    {
        // Default resource and program file names, kept when the XML omits these attributes.
        resources="gstyle.rsc";
        program  ="gstyle.pgm";
    }
}
public class program
{
    [System.Xml.Serialization.XmlAttribute]public int            layers;
    [System.Xml.Serialization.XmlAttribute]public int            groups;
    [System.Xml.Serialization.XmlAttribute]public string            path;
    [System.Xml.Serialization.XmlElement]  public Handler[]     handler;
    /// <summary>
    /// Defaults: no layers or groups, a "funcs" path and a table that maps each source name to a
    /// .fnc file name.
    /// </summary>
    public program()
    {
        layers=0;
        groups=0;
        path="funcs";
        handler=new Handler[]
        {
            new Handler("EMERGENCY", "emergency.fnc"),
            new Handler("MINUTES", "minutes.fnc"),
            new Handler("HOURS", "hours.fnc"),
            new Handler("DOW", "dow.fnc"),
            new Handler("DOM", "dom.fnc"),
            new Handler("MONTH", "month.fnc"),
            new Handler("YEAR", "year.fnc"),
            new Handler("DATE", "date.fnc"),
            new Handler("TIME", "time.fnc"),
            new Handler("POSITION", "position.fnc"),
            new Handler("LEFTCHAR", "leftchar.fnc"),
            new Handler("RIGHTCHAR", "rightchar.fnc"),
            new Handler("BOTHCHARS", "bothchars.fnc"),
            new Handler("UP", "up.fnc"),
            new Handler("DOWN", "down.fnc"),
            new Handler("DIRECTION", "direction.fnc"),
            new Handler("GONG", "gong.fnc"),
            new Handler("CALL", "call.fnc"),
            new Handler("LOCATION", "location.fnc"),
            new Handler("LOAD", "load.fnc"),
            new Handler("FULL", "full.fnc"),
            new Handler("OVERLOAD", "overload.fnc"),
            new Handler("ALARM", "alarm.fnc"),
            new Handler("FIREUNIT", "fireunit.fnc"),
            new Handler("LOADING", "loading.fnc"),
            new Handler("FAILURE", "failure.fnc"),
            new Handler("REVISION", "revision.fnc"),
            new Handler("BUTTON", "button.fnc"),
            new Handler("CAPACITY", "capacity.fnc"),
            new Handler("SPEED", "speed.fnc"),
            new Handler("SERIAL", "serial.fnc"),
            new Handler("LAYOUT", "layout.fnc"),
            new Handler("ISOCHRON", "isochron.fnc"),
            new Handler("DOOR", "door.fnc"),
            new Handler("INTEND", "intend.fnc"),
            new Handler("RET", "ret.fnc"),
            new Handler("OPTION0", "option0.fnc"),
            new Handler("OPTION1", "option1.fnc"),
            new Handler("OPTION2", "option2.fnc"),
            new Handler("OPTION3", "option3.fnc")
        };
    }
}
public class Handler
{
    [System.Xml.Serialization.XmlAttribute]public string source;
    [System.Xml.Serialization.XmlAttribute]public string file;
    public Handler(){}
    /// <summary>
    /// Pairs a source name with its file; the empty constructor is what XmlSerializer uses.
    /// </summary>
    public Handler(string s, string f){source=s;file=f;}
}

public class resources
{
    public Images    images;
    public Icons     icons;
    public Fonts     fonts;
    public Sounds    sounds;
    public Texts     texts;
    public Strings   strings;
    public resources(){images=new Images(); icons=new Icons(); fonts=new Fonts(); sounds=new Sounds(); texts=new Texts(); strings=new Strings();}
}
public abstract class element
{
    /// <summary>
    /// Gives every resource an integer id attribute.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]public int id;
}
public abstract class linkelement:element
{
    /// <summary>
    /// link itself is not serialized; subclasses expose it under their own attribute name (img on
    /// Icon, text on Str).
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]public int link;
}
public abstract class fselement:element
{
    [System.Xml.Serialization.XmlAttribute]public string file;
}
public interface Ielements{}
public interface Ifselements : Ielements
{
    string path{get;}
}
public abstract class elements<T> : Ielements
{
    /// <summary>
    /// data is not serialized directly. Subclasses wrap it in a property named after their XML
    /// element, and count is stored apart from its length.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]public T[] data;
    [System.Xml.Serialization.XmlAttribute]public int count {get; set;}
}
public abstract class fselements<T> : elements<T>, Ifselements
{
    /// <summary>
    /// Folder-name attribute; each subclass constructor sets its default.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]public string path{get;set;}
}
public class Images : fselements<Image>
{
    /// <summary>
    /// Reads and writes the shared data array, so &lt;image&gt; elements fill data.
    /// </summary>
    [System.Xml.Serialization.XmlElement]public Image[] image{get{return data;}set{data=value;}}
    public Images(){count=0; path="images";}
}
public class Image : fselement
{
    [System.Xml.Serialization.XmlAttribute]public int width;
    [System.Xml.Serialization.XmlAttribute]public int height;
    public Image(){}
    public Image(int w, int h){width=w; height=h;}
}
public class Icons : elements<Icon>
{
    /// <summary>
    /// Icons are stored in this field itself, and nothing here sets the inherited data from it.
    /// </summary>
    [System.Xml.Serialization.XmlElement]public Icon[] icon;
    public Icons(){count=0;}
}
public class Icon : linkelement
{
    [System.Xml.Serialization.XmlAttribute]public int x;
    [System.Xml.Serialization.XmlAttribute]public int y;
    [System.Xml.Serialization.XmlAttribute]public int width;
    [System.Xml.Serialization.XmlAttribute]public int height;
    /// <summary>
    /// Serializes the inherited link as the img attribute.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]public int img{get{return link;}set{link=value;}}
    public Icon(){}
    public Icon(int X, int Y, int w, int h){x=X;y=Y;width=w;height=h;}
}
public class Fonts : fselements<Font>
{
    [System.Xml.Serialization.XmlElement]public Font[] font{get{return data;}set{data=value;}}
    public Fonts(){count=0; path="fonts";}
}
public class Font : fselement{}
public class Sounds : fselements<Sound>
{
    [System.Xml.Serialization.XmlElement]public Sound[] sound{get{return data;}set{data=value;}}
    public Sounds(){count=0; path="sounds";}
}
public class Sound:fselement{}
public class Texts : fselements<Text>
{
    [System.Xml.Serialization.XmlElement]public Text[] text{get{return data;}set{data=value;}}
    public Texts(){count=0; path="texts";}
}
public class Text:fselement{}
public class Strings : elements<Str>
{
    /// <summary>
    /// Items are written as &lt;string&gt; elements; the property is named str because string is a
    /// keyword.
    /// </summary>
    [System.Xml.Serialization.XmlElement(ElementName="string")]public Str[] str{get{return data;}set{data=value;}}
    public Strings(){count=0;}
}
public class Str : linkelement
{
    [System.Xml.Serialization.XmlAttribute]public int line;
    /// <summary>
    /// Serializes the inherited link as the text attribute.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]public int text{get{return link;}set{link=value;}}
    public Str(){}
    public Str(int l){line=l;}
}
}//Styler
