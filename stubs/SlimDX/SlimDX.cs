// Stand-in for SlimDX's Direct3D 9 wrapper, which runs on Windows only and is not served here.
// It is not a renderer: it holds only the members that the Pacman libraries call, and draws with
// System.Drawing into a back buffer that Present copies onto the device window and the controls
// inside it, so that what the game draws can be seen. Render states, caps and result watches are
// accepted and not modelled.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SlimDX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static bool operator ==(Vector4 left, Vector4 right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z && left.W == right.W;
        }

        public static bool operator !=(Vector4 left, Vector4 right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector4 && this == (Vector4)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
        }
    }

    /// <summary>
    /// Only the diagonal is kept, since the callers only scale.
    /// </summary>
    public struct Matrix
    {
        public float M11;
        public float M22;
        public float M33;
        public float M44;

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }
    }

    public struct Color4
    {
        public float Alpha;
        public float Red;
        public float Green;
        public float Blue;

        public Color4(Color color)
        {
            Alpha = color.A / 255f;
            Red = color.R / 255f;
            Green = color.G / 255f;
            Blue = color.B / 255f;
        }

        public static implicit operator Color4(Color color)
        {
            return new Color4(color);
        }

        internal Color ToColor()
        {
            return Color.FromArgb((int)(Alpha * 255), (int)(Red * 255), (int)(Green * 255), (int)(Blue * 255));
        }
    }

    public struct Result
    {
        private readonly int code;

        internal Result(int code)
        {
            this.code = code;
        }

        public bool IsSuccess
        {
            get { return code >= 0; }
        }

        public static bool operator ==(Result left, Result right)
        {
            return left.code == right.code;
        }

        public static bool operator !=(Result left, Result right)
        {
            return left.code != right.code;
        }

        public override bool Equals(object obj)
        {
            return obj is Result && this == (Result)obj;
        }

        public override int GetHashCode()
        {
            return code;
        }
    }

    public enum ResultWatchFlags { None, AlwaysIgnore, Throw }

    public static class Configuration
    {
        /// <summary>
        /// The stand-in never fails a call, so there is nothing to watch.
        /// </summary>
        public static void AddResultWatch(Result result, ResultWatchFlags flags) { }
    }
}

namespace SlimDX.Direct3D9
{
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage { Position, PositionTransformed, Color }
    public enum DeclarationType { Float4, Color }
    [Flags] public enum VertexFormat { None = 0, PositionRhw = 4, Diffuse = 64 }
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { PureDevice = 16, SoftwareVertexProcessing = 32, HardwareVertexProcessing = 64 }
    [Flags] public enum DeviceCaps { HWTransformAndLight = 65536, PureDevice = 1048576 }
    public enum Format { Unknown = 0, A8R8G8B8 = 21 }
    public enum SwapEffect { Discard = 1 }
    public enum MultisampleType { None }
    public enum RenderState { AlphaBlendEnable, SourceBlend, DestinationBlend }
    public enum Blend { SourceAlpha = 5, InverseSourceAlpha = 6, DestinationAlpha = 7 }
    public enum SpriteFlags { None = 0, AlphaBlend = 16 }
    public enum PrimitiveType { TriangleStrip = 5, TriangleFan = 6 }
    [Flags] public enum ClearFlags { Target = 1 }
    public enum Usage { Dynamic = 512 }
    public enum Pool { Default }
    public enum Filter { Point = 2 }

    public static class ResultCode
    {
        public static readonly Result Success = new Result(0);
        public static readonly Result DeviceLost = new Result(-2005530520);
        public static readonly Result DeviceNotReset = new Result(-2005530519);
    }

    public class Direct3D9Exception : Exception
    {
        public Direct3D9Exception(string message) : base(message) { }
    }

    public class Capabilities
    {
        /// <summary>
        /// A software stand-in reports no hardware caps.
        /// </summary>
        public DeviceCaps DeviceCaps;
    }

    public class AdapterInformation
    {
        public Capabilities GetCaps(DeviceType type)
        {
            return new Capabilities();
        }
    }

    public class Direct3D : IDisposable
    {
        public AdapterInformation[] Adapters = { new AdapterInformation() };

        public void Dispose() { }
    }

    public class PresentParameters
    {
        public int BackBufferCount;
        public bool Windowed;
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public IntPtr DeviceWindowHandle;
        public SwapEffect SwapEffect;
        public Format AutoDepthStencilFormat;
        public MultisampleType Multisample;
        public bool EnableAutoDepthStencil;
    }

    public class Device : IDisposable
    {
        private readonly IntPtr windowHandle;
        private readonly System.Diagnostics.Stopwatch refresh = System.Diagnostics.Stopwatch.StartNew();
        internal readonly Graphics Graphics;

        /// <summary>
        /// What has been drawn since the last Clear; Present copies it onto the device window.
        /// </summary>
        public readonly Bitmap BackBuffer;

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
        {
            if (presentParameters.BackBufferWidth <= 0 || presentParameters.BackBufferHeight <= 0)
                throw new Direct3D9Exception("The back buffer has no area.");
            windowHandle = presentParameters.DeviceWindowHandle;
            BackBuffer = new Bitmap(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight, PixelFormat.Format32bppArgb);
            Graphics = Graphics.FromImage(BackBuffer);
            Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            // A fullscreen device takes the whole screen at the back buffer's resolution.
            if (!presentParameters.Windowed)
                Control.FromHandle(windowHandle).Bounds = new Rectangle(0, 0, BackBuffer.Width, BackBuffer.Height);
        }

        public VertexFormat VertexFormat { get; set; }

        public void SetRenderState(RenderState state, bool value) { }

        public void SetRenderState(RenderState state, Blend value) { }

        public void Clear(ClearFlags flags, int color, float zdepth, int stencil)
        {
            if ((flags & ClearFlags.Target) != 0)
                Graphics.Clear(Color.FromArgb(color));
        }

        public void BeginScene() { }

        public void EndScene() { }

        public Result TestCooperativeLevel()
        {
            return ResultCode.Success;
        }

        /// <summary>
        /// Fills each triangle of the strip or fan in its first vertex's colour; a fan's triangles
        /// all start at the first vertex. The vertices are read as the vertex format lays them
        /// out: the transformed position's X and Y first, then the diffuse colour after the four
        /// position floats.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, int primitiveCount, T[] data) where T : struct
        {
            int stride = Marshal.SizeOf(typeof(T));
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr start = pinned.AddrOfPinnedObject();
                for (int i = 0; i < primitiveCount; i++)
                {
                    int first = primitiveType == PrimitiveType.TriangleFan ? 0 : i;
                    PointF[] triangle = new PointF[3];
                    for (int v = 0; v < 3; v++)
                    {
                        float[] xy = new float[2];
                        Marshal.Copy(start + (v == 0 ? first : i + v) * stride, xy, 0, 2);
                        triangle[v] = new PointF(xy[0], xy[1]);
                    }
                    int color = (VertexFormat & VertexFormat.Diffuse) != 0 ? Marshal.ReadInt32(start + first * stride + 16) : -1;
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(color)))
                        Graphics.FillPolygon(brush, triangle);
                }
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Like the default presentation interval, it waits for the next refresh of a 60 Hz display.
        /// The frame is shown on the device window and on every control inside it, as a fullscreen
        /// device shows it over the form's child controls.
        /// </summary>
        public void Present()
        {
            int wait = 1000 / 60 - (int)refresh.ElapsedMilliseconds;
            if (wait > 0) System.Threading.Thread.Sleep(wait);
            refresh.Restart();
            Control window = Control.FromHandle(windowHandle);
            if (window != null) PresentOn(window, 0, 0);
        }

        /// <summary>
        /// Draws the back buffer on the control with its origin at x, y of the control's client
        /// area, then on each child at the child's own offset.
        /// </summary>
        private void PresentOn(Control control, int x, int y)
        {
            if (!control.IsHandleCreated) return;
            using (Graphics g = control.CreateGraphics())
                g.DrawImageUnscaled(BackBuffer, x, y);
            foreach (Control child in control.Controls)
                PresentOn(child, x - child.Left, y - child.Top);
        }

        public void Dispose()
        {
            Graphics.Dispose();
            BackBuffer.Dispose();
        }
    }

    public class SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Surface : IDisposable
    {
        public SurfaceDescription Description;

        public void Dispose() { }
    }

    public class Texture : IDisposable
    {
        internal readonly Bitmap Image;

        private Texture(Bitmap image)
        {
            Image = image;
        }

        /// <summary>
        /// Reads the image file into memory; a missing or unreadable file throws.
        /// </summary>
        public static Texture FromFile(Device device, string fileName, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            using (System.Drawing.Image file = System.Drawing.Image.FromFile(fileName))
                return new Texture(new Bitmap(file));
        }

        public Surface GetSurfaceLevel(int level)
        {
            return new Surface { Description = new SurfaceDescription { Width = Image.Width, Height = Image.Height } };
        }

        public void Dispose()
        {
            Image.Dispose();
        }
    }

    public class Sprite : IDisposable
    {
        private readonly Device device;

        public Sprite(Device device)
        {
            this.device = device;
        }

        public Matrix Transform = Matrix.Scaling(1, 1, 1);

        public void Begin(SpriteFlags flags) { }

        public void End() { }

        /// <summary>
        /// Draws the source rectangle of the texture with its centre at the position, both scaled
        /// by the transform, and multiplies every pixel by the colour, alpha included.
        /// </summary>
        public void Draw(Texture texture, Rectangle sourceRectangle, Vector3 center, Vector3 position, Color4 color)
        {
            RectangleF destination = new RectangleF(
                (position.X - center.X) * Transform.M11, (position.Y - center.Y) * Transform.M22,
                sourceRectangle.Width * Transform.M11, sourceRectangle.Height * Transform.M22);
            Bitmap image = texture.Image;
            if (color.Alpha == 1 && color.Red == 1 && color.Green == 1 && color.Blue == 1)
            {
                device.Graphics.DrawImage(image, destination, sourceRectangle, GraphicsUnit.Pixel);
                return;
            }
            // The tint is applied to the frame alone, not to the whole sheet.
            using (Bitmap frame = image.Clone(sourceRectangle, PixelFormat.Format32bppArgb))
            using (ImageAttributes tint = new ImageAttributes())
            {
                tint.SetColorMatrix(new ColorMatrix(new float[][] {
                    new float[] { color.Red, 0, 0, 0, 0 },
                    new float[] { 0, color.Green, 0, 0, 0 },
                    new float[] { 0, 0, color.Blue, 0, 0 },
                    new float[] { 0, 0, 0, color.Alpha, 0 },
                    new float[] { 0, 0, 0, 0, 1 } }));
                device.Graphics.DrawImage(frame, Rectangle.Round(destination), 0, 0, frame.Width, frame.Height, GraphicsUnit.Pixel, tint);
            }
        }

        public void Dispose() { }
    }

    public class Line : IDisposable
    {
        private readonly Device device;

        public Line(Device device)
        {
            this.device = device;
        }

        public float Width = 1;

        public void Draw(Vector2[] vertexList, Color4 color)
        {
            PointF[] points = Array.ConvertAll(vertexList, v => new PointF(v.X, v.Y));
            using (Pen pen = new Pen(color.ToColor(), Width))
                device.Graphics.DrawLines(pen, points);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Nothing draws text, so the font keeps nothing; the GDI font stays its caller's.
    /// </summary>
    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font) { }

        public void Dispose() { }
    }
}
