// Stand-in for Managed DirectX 1.1 Direct3D: draws through System.Drawing onto the window the
// device was made for. Only the members the game calls; render and stage states are only kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    public enum Cull { None = 1 }
    public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }
    public enum TextureStageStates { AlphaOperation = 4, AlphaArgument1 = 5, AlphaArgument2 = 6 }
    public enum TextureOperation { Modulate = 4 }
    public enum TextureArgument { Current = 1, TextureColor = 2 }
    public enum Usage { None = 0 }
    public enum Pool { Managed = 1 }
    public enum Format { A8R8G8B8 = 21 }
    public enum Filter { None = 1 }
    [Flags] public enum LockFlags { None = 0 }
    [Flags] public enum VertexFormats { Transformed = 0x4, Diffuse = 0x40, Texture1 = 0x100 }
    public enum PrimitiveType { TriangleStrip = 5 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    public class RenderStates
    {
        public Cull CullMode;
        public bool Lighting;
        public Blend SourceBlend;
        public Blend DestinationBlend;
        public bool AlphaBlendEnable;
    }

    public class CustomVertex
    {
        public struct TransformedColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            public float X, Y, Z, Rhw;
            public int Color;
            public float Tu, Tv;
        }
    }

    /// <summary>
    /// Draws each quad of the stream source into a back buffer the size of the window's client
    /// area; Present copies the back buffer onto the window.
    /// </summary>
    public class Device : IDisposable
    {
        private Control window;
        private Bitmap backBuffer;
        private Graphics graphics;
        private Texture texture;
        private VertexBuffer streamSource;
        private RenderStates renderState = new RenderStates();
        private Dictionary<TextureStageStates, int> stageStates = new Dictionary<TextureStageStates, int>();

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            window = renderWindow;
            backBuffer = new Bitmap(Math.Max(1, renderWindow.ClientSize.Width), Math.Max(1, renderWindow.ClientSize.Height), PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(backBuffer);
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public RenderStates RenderState { get { return renderState; } }
        public VertexFormats VertexFormat { get; set; }

        /// <summary>
        /// Only the value is recorded, and nothing reads it back, so the stage state has no effect
        /// on drawing here, unlike Direct3D, where it sets how the texture stage combines alpha.
        /// </summary>
        public void SetTextureStageState(int stage, TextureStageStates state, int value)
        {
            stageStates[state] = value;
        }

        public void SetTexture(int stage, Texture texture)
        {
            this.texture = texture;
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            streamSource = streamData;
        }

        /// <summary>
        /// Takes the strip's four vertices (top-left, top-right, bottom-left, bottom-right) and
        /// draws the texture's Tu/Tv rectangle onto the quad they span, scaled by the vertex colour;
        /// with no texture the quad is filled with the vertex colour.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            // The primitive type, start vertex and count are ignored: the first four vertices are
            // always drawn as one quad, and only the first vertex's colour counts, whereas
            // Direct3D draws primitiveCount primitives from startVertex and blends the colours of
            // all the vertices.
            CustomVertex.TransformedColoredTextured[] v = (CustomVertex.TransformedColoredTextured[])streamSource.Data;
            PointF[] dest = { new PointF(v[0].X, v[0].Y), new PointF(v[1].X, v[1].Y), new PointF(v[2].X, v[2].Y) };
            Color color = Color.FromArgb(v[0].Color);
            if (texture == null)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.FillPolygon(brush, new PointF[] { dest[0], dest[1], new PointF(v[3].X, v[3].Y), dest[2] });
                }
                return;
            }
            Bitmap image = texture.Bitmap;
            RectangleF src = RectangleF.FromLTRB(v[0].Tu * image.Width, v[0].Tv * image.Height, v[3].Tu * image.Width, v[3].Tv * image.Height);
            if (src.Width <= 0 || src.Height <= 0 || color.A == 0) return;
            if (color.ToArgb() == Color.White.ToArgb())
            {
                graphics.DrawImage(image, dest, src, GraphicsUnit.Pixel);
                return;
            }
            // GDI+ applies a colour matrix to the whole image, so only the drawn part is given one.
            using (Bitmap part = image.Clone(src, PixelFormat.Format32bppArgb))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix00 = color.R / 255f;
                matrix.Matrix11 = color.G / 255f;
                matrix.Matrix22 = color.B / 255f;
                matrix.Matrix33 = color.A / 255f;
                attributes.SetColorMatrix(matrix);
                graphics.DrawImage(part, dest, new RectangleF(0, 0, part.Width, part.Height), GraphicsUnit.Pixel, attributes);
            }
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            // The flags, depth and stencil are ignored and only the colour target is cleared,
            // whereas Direct3D also clears the depth buffer when ZBuffer is given.
            graphics.Clear(color);
        }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present()
        {
            if (window.IsDisposed) return;
            using (Graphics g = window.CreateGraphics())
            {
                g.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }

        public void Dispose()
        {
            graphics.Dispose();
            backBuffer.Dispose();
        }
    }

    public class VertexBuffer : IDisposable
    {
        private Array data;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            data = Array.CreateInstance(typeVertexType, numVerts);
        }

        internal Array Data { get { return data; } }

        /// <summary>
        /// The offset, size and flags are ignored, so the stream always writes from the start of
        /// the buffer, whereas Direct3D locks the range that is asked for.
        /// </summary>
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            return new GraphicsStream(data);
        }

        public void Unlock() { }

        public void Dispose() { }
    }

    public class Texture : IDisposable
    {
        internal Bitmap Bitmap;

        internal Texture(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Surface GetSurfaceLevel(int level)
        {
            return new Surface(this);
        }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }

    public class Surface
    {
        internal Texture Owner;

        internal Surface(Texture owner)
        {
            Owner = owner;
        }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Loads the image at the given size; pixels of the colour key become transparent (0: none).
        /// </summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            // Mip levels, usage, format, pool and both filters are ignored: the image is always
            // stretched to width by height with nearest-neighbour sampling, whereas Direct3DX
            // filters the image with the filter it is given.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Load(bitmap, srcFile, colorKey);
            return new Texture(bitmap);
        }

        internal static void Load(Bitmap target, string srcFile, int colorKey)
        {
            using (Image image = Image.FromFile(srcFile))
            using (Graphics g = Graphics.FromImage(target))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.DrawImage(image, new Rectangle(0, 0, target.Width, target.Height));
            }
            if (colorKey == 0) return;
            Rectangle all = new Rectangle(0, 0, target.Width, target.Height);
            BitmapData bits = target.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int[] pixels = new int[target.Width * target.Height];
            Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i] == colorKey) pixels[i] = 0;
            }
            Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
            target.UnlockBits(bits);
        }
    }

    public static class SurfaceLoader
    {
        /// <summary>
        /// Loads another image into the surface's texture, stretched to its size.
        /// </summary>
        public static void FromFile(Surface surface, string srcFile, Filter filter, int colorKey)
        {
            TextureLoader.Load(surface.Owner.Bitmap, srcFile, colorKey);
        }
    }
}
