// Stand-in for Microsoft XNA Framework 3.1: graphics. It is not a renderer: Clear and DrawString reach the
// window's back buffer; textures, effects, vertex and index buffers and the 3D cube are taken and not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        private Color(byte r, byte g, byte b, byte a) : this() { R = r; G = g; B = b; A = a; }
        public Color(Vector3 vector) : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), 255) { }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        private static byte ToByte(float f) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f); }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color SlateGray { get { return new Color(112, 128, 144, 255); } }

        internal System.Drawing.Color ToDrawing() { return System.Drawing.Color.FromArgb(A, R, G, B); }
    }

    public enum SurfaceFormat { Color }
    public enum MultiSampleType { None }
    public enum ShaderProfile { PS_2_0 }
    public enum SpriteBlendMode { AlphaBlend }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { SaveState }
    public enum SpriteEffects { None, FlipHorizontally }
    public enum TextureAddressMode { Border }
    public enum PrimitiveType { TriangleList }
    public enum BufferUsage { WriteOnly }
    public enum SetDataOptions { NoOverwrite }

    public struct Viewport
    {
        public Rectangle TitleSafeArea { get; internal set; }
    }

    public class GraphicsDeviceCapabilities
    {
        /// <summary>
        /// Fixed at PS_2_0 whatever the hardware, where XNA reports the card's highest pixel shader
        /// profile.
        /// </summary>
        public ShaderProfile MaxPixelShaderProfile { get { return ShaderProfile.PS_2_0; } }
    }

    public class PresentationParameters
    {
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class DisplayMode
    {
        /// <summary>
        /// Always Color whatever the desktop's format, where XNA reports the real one.
        /// </summary>
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    public class SamplerState
    {
        public Color BorderColor { get; set; }
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = { new SamplerState() };
        /// <summary>
        /// Only sampler 0 exists, so any other index throws IndexOutOfRangeException, where XNA's
        /// device has 16.
        /// </summary>
        public SamplerState this[int index] { get { return states[index]; } }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public class GraphicsDevice
    {
        private readonly Control control;
        private readonly Bitmap backBuffer;
        private readonly System.Drawing.Graphics graphics;
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(Control control, int iWidth, int iHeight)
        {
            this.control = control;
            backBuffer = new Bitmap(iWidth, iHeight, PixelFormat.Format24bppRgb);
            graphics = System.Drawing.Graphics.FromImage(backBuffer);
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            Viewport = new Viewport { TitleSafeArea = new Rectangle(0, 0, iWidth, iHeight) };
            GraphicsDeviceCapabilities = new GraphicsDeviceCapabilities();
            PresentationParameters = new PresentationParameters();
            DisplayMode = new DisplayMode();
            SamplerStates = new SamplerStateCollection();
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
        }

        public Viewport Viewport { get; private set; }
        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        // What is drawn while a render target is set never reaches the window.
        internal System.Drawing.Graphics Target { get { return renderTarget == null ? graphics : null; } }

        public void Clear(Color color)
        {
            if (Target != null) Target.Clear(System.Drawing.Color.FromArgb(255, color.R, color.G, color.B));
        }

        /// <summary>
        /// The index is ignored, and the target's GetTexture gives a new texture with no pixels
        /// rather than, as in XNA, what was drawn into it.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount)
        {
        }

        internal void Present()
        {
            if (control.IsDisposed || !control.Visible) return;
            using (System.Drawing.Graphics g = control.CreateGraphics())
            {
                g.DrawImage(backBuffer, control.ClientRectangle);
            }
        }
    }

    public class Texture2D
    {
        internal Texture2D(int iWidth, int iHeight) { Width = iWidth; Height = iHeight; }

        public int Width { get; private set; }
        public int Height { get; private set; }

        // The size stands in a PNG file's IHDR chunk, big-endian, from byte 16.
        internal static Texture2D FromPng(string sPath)
        {
            byte[] header = new byte[24];
            using (FileStream fs = File.OpenRead(sPath))
            {
                if (fs.Read(header, 0, 24) != 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                    throw new Content.ContentLoadException(sPath + " is not a PNG image.");
            }
            return new Texture2D(ReadInt(header, 16), ReadInt(header, 20));
        }

        private static int ReadInt(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }
    }

    public class RenderTarget2D
    {
        private readonly int iWidth, iHeight;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            iWidth = width;
            iHeight = height;
        }

        public Texture2D GetTexture() { return new Texture2D(iWidth, iHeight); }
    }

    public class SpriteFont
    {
        private readonly Font font;
        private readonly float fSpacing;
        private static readonly StringFormat format = StringFormat.GenericTypographic;
        private static readonly System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));

        // XNA's font description XML: FontName, Size (points), Spacing (pixels between characters), Style.
        internal SpriteFont(string sPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(sPath);
            XmlNode asset = doc.SelectSingleNode("//Asset");
            string sStyle = asset.SelectSingleNode("Style").InnerText.Trim().Replace(" ", string.Empty);
            FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), sStyle, true);
            // The glyphs come from the installed system font of that name, drawn by GDI+, not from
            // a bitmap font built ahead of time as in XNA, so shapes and sizes can differ.
            font = new Font(asset.SelectSingleNode("FontName").InnerText.Trim(), float.Parse(asset.SelectSingleNode("Size").InnerText, System.Globalization.CultureInfo.InvariantCulture), style, GraphicsUnit.Point);
            fSpacing = float.Parse(asset.SelectSingleNode("Spacing").InnerText, System.Globalization.CultureInfo.InvariantCulture);
        }

        private string[] Lines(string text) { return text.Split('\n'); }

        private float LineWidth(string sLine)
        {
            lock (measure)
            {
                return measure.MeasureString(sLine, font, PointF.Empty, format).Width + fSpacing * Math.Max(0, sLine.Length - 1);
            }
        }

        public Vector2 MeasureString(string text)
        {
            string[] lines = Lines(text);
            float fWidth = 0f;
            foreach (string sLine in lines) fWidth = Math.Max(fWidth, LineWidth(sLine));
            return new Vector2(fWidth, font.GetHeight(96f) * lines.Length);
        }

        internal void Draw(System.Drawing.Graphics g, string text, float x, float y, Brush brush)
        {
            foreach (string sLine in Lines(text))
            {
                if (fSpacing == 0f)
                {
                    g.DrawString(sLine, font, brush, x, y, format);
                }
                else
                {
                    float fX = x;
                    foreach (char c in sLine)
                    {
                        g.DrawString(c.ToString(), font, brush, fX, y, format);
                        fX += LineWidth(c.ToString()) + fSpacing;
                    }
                }
                y += font.GetHeight(96f);
            }
        }
    }

    public class SpriteBatch
    {
        private readonly GraphicsDevice graphicsDevice;

        public SpriteBatch(GraphicsDevice graphicsDevice) { this.graphicsDevice = graphicsDevice; }

        /// <summary>
        /// Begin and End do nothing: DrawString draws at once instead of at End as in XNA's
        /// deferred mode, so sort mode and layer depth change nothing.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text.ToString(), position, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            System.Drawing.Graphics g = graphicsDevice.Target;
            if (g == null || color.A == 0 || string.IsNullOrEmpty(text)) return;

            // The effects argument is ignored, so FlipHorizontally text is not mirrored as it is
            // in XNA; rotation, origin and scale are applied in XNA's order.
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            g.TranslateTransform(position.X, position.Y);
            g.RotateTransform(MathHelper.ToDegrees(rotation));
            g.ScaleTransform(scale.X, scale.Y);
            using (SolidBrush brush = new SolidBrush(color.ToDrawing()))
            {
                spriteFont.Draw(g, text, -origin.X, -origin.Y, brush);
            }
            g.Restore(state);
        }
    }

    public class EffectParameter
    {
        internal float fValue;
        public void SetValue(float value) { fValue = value; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection(IEnumerable<string> names)
        {
            foreach (string sName in names) parameters[sName] = new EffectParameter();
        }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                return parameters.TryGetValue(name, out parameter) ? parameter : null;
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection
    {
        private readonly EffectPass[] passes = { new EffectPass() };
        public EffectPass this[int index] { get { return passes[index]; } }
        public int Count { get { return passes.Length; } }
    }

    public class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();
        public EffectPassCollection Passes { get { return passes; } }
    }

    public class EffectTechniqueCollection
    {
        private readonly EffectTechnique[] techniques = { new EffectTechnique() };
        public EffectTechnique this[int index] { get { return techniques[index]; } }
    }

    public class EffectPool
    {
    }

    // One technique with one pass; its parameters are the effect's top-level float declarations.
    public class Effect
    {
        internal Effect(IEnumerable<string> parameterNames)
        {
            Parameters = new EffectParameterCollection(parameterNames);
            Techniques = new EffectTechniqueCollection();
        }

        internal static Effect FromFile(string sPath)
        {
            List<string> names = new List<string>();
            // The file is never compiled, and the pattern misses floats with an initial value or a
            // qualifier as well as all other types, which then index as null, where XNA lists
            // every parameter.
            foreach (Match m in Regex.Matches(File.ReadAllText(sPath), @"^\s*float\s+(\w+)\s*;", RegexOptions.Multiline))
                names.Add(m.Groups[1].Value);
            return new Effect(names);
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get { return Techniques[0]; } }

        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(new string[0]) { }

        public bool TextureEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Matrix World { get; set; }
        public Texture2D Texture { get; set; }
        public Vector3 AmbientLightColor { get; set; }
    }

    public struct VertexElement
    {
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public const int SizeInBytes = 32;
        /// <summary>
        /// Three empty elements that describe no layout, unlike XNA's position, normal and texture
        /// coordinate entries.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[3];
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public class VertexBuffer
    {
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        /// <summary>
        /// Size and usage are ignored and SetData keeps nothing, so data larger than the buffer
        /// does not throw as it does in XNA.
        /// </summary>
        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { }
        public void SetData<T>(T[] data) { }
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) { }
    }

    public class IndexBuffer
    {
    }

    public class DynamicIndexBuffer : IndexBuffer
    {
        public DynamicIndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage) { }
        public void SetData<T>(T[] data) { }
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride) { }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream() };
        public VertexStream this[int index] { get { return streams[index]; } }
    }
}
