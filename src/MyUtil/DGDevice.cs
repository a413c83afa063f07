/*
 * Draws 2D rectangles and sprites in screen pixels through a Direct3D device bound to a Windows
 * Forms window. Init creates the device, sets alpha blending and a four-vertex buffer, and
 * publishes the device to DGTexture. Every public drawing overload fills the four corners of a
 * quad and hands them to drawRectPrim, which copies them into the vertex buffer and draws two
 * triangles. A frame is expected to run as Clear, BeginScene, the draw calls, EndScene, then
 * Present. The shared vertices array is scratch space that each draw call fully overwrites.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using System.Drawing;

namespace MyUtil
{
    class DGDevice
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; the frame methods and
        /// drawRectPrim then return without touching Direct3D.
        /// </summary>
        Device device;
        /// <summary>
        /// Holds exactly four vertices, one quad; drawRectPrim overwrites it on every draw.
        /// </summary>
        VertexBuffer vertexBuffer;
        /// <summary>
        /// Scratch quad reused by the overloads, ordered top-left, top-right, bottom-left,
        /// bottom-right so that a two-triangle strip covers the rectangle.
        /// </summary>
        CustomVertex.TransformedColoredTextured[] vertices;

        public Device Device { get { return device; } }

        public DGDevice(Form form)
        {
            Init(form);
        }

        public DGDevice() { }

        /// <summary>
        /// Releases the buffer and device if Dispose was never called; Dispose then suppresses this
        /// finalizer so the release does not run twice.
        /// </summary>
        ~DGDevice()
        {
            Dispose();
        }

        private bool Init(Form form)
        {
            // 各種設定を行う
            PresentParameters presentParams = new PresentParameters();
            // A windowed device with a 16-bit depth buffer; Clear relies on that depth buffer
            // because it clears the ZBuffer as well as the target.
            presentParams.Windowed                 = true;
            presentParams.SwapEffect               = SwapEffect.Discard;
            presentParams.EnableAutoDepthStencil   = true;
            presentParams.AutoDepthStencilFormat   = DepthFormat.D16;

            // デバイスの初期化
            try
            {
                // Adapter 0 with hardware rasterization and vertex processing done on the CPU; a
                // DirectXException here leaves device null and propagates to the constructor's
                // caller.
                device = new Device(0, DeviceType.Hardware, form,
                                        CreateFlags.SoftwareVertexProcessing, presentParams);
            }
            catch (DirectXException directXExcp)
            {
                throw directXExcp;
            }

            // レンダリングステートを設定する
            device.RenderState.CullMode = Cull.None;
            // Transformed vertices are already in screen space, so lighting is switched off, and
            // culling is off so the winding of the strip's triangles does not matter.
            device.RenderState.Lighting = false;
            // Standard alpha blending: the result is src × srcAlpha + dest × (1 − srcAlpha).
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.AlphaBlendEnable = true;
            // Stage 0 alpha is texture alpha times the incoming vertex alpha, so the alpha of the
            // Color passed to a draw call fades the whole sprite; alpha 128 on an opaque texel
            // gives about half transparency.
            device.SetTextureStageState(0, TextureStageStates.AlphaOperation, (int)TextureOperation.Modulate);
            device.SetTextureStageState(0, TextureStageStates.AlphaArgument1, (int)TextureArgument.TextureColor);
            device.SetTextureStageState(0, TextureStageStates.AlphaArgument2, (int)TextureArgument.Current);

            // Four corners per quad; Managed pool lets Direct3D keep a system-memory copy of the
            // buffer.
            vertices = new CustomVertex.TransformedColoredTextured[4];
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.TransformedColoredTextured), 4, device,
                Usage.None, CustomVertex.TransformedColoredTextured.Format, Pool.Managed);

            // デバイスが利用するテクスチャはこのクラスから生成する
            DGTexture.Direct3DDevice = device;

            // Init only ever returns true; failure shows up as the rethrown exception instead.
            return true;
        }

        // テクスチャの掛かってない長方体を書く関数
        public void DrawBox(int x, int y, int width, int height, Color color)
        {
            // Pixel corners of the box; with x=10, y=20, width=30, height=5 the corners are
            // (10,20), (40,20), (10,25), (40,25) before drawRectPrim adds its vertical offset.
            vertices[0].X = x;
            vertices[0].Y = y;
            vertices[1].X = x + width;
            vertices[1].Y = y;
            vertices[2].X = x;
            vertices[2].Y = y + height;
            vertices[3].X = x + width;
            vertices[3].Y = y + height;
            vertices[0].Tu = 0.0f;
            vertices[0].Tv = 0.0f;
            vertices[1].Tu = 1.0f;
            vertices[1].Tv = 0.0f;
            vertices[2].Tu = 0.0f;
            vertices[2].Tv = 1.0f;
            vertices[3].Tu = 1.0f;
            vertices[3].Tv = 1.0f;
            for (int i = 0; i < 4; ++i)
            {
                // Rhw of 1 marks the vertices as pretransformed, so X and Y are taken directly as
                // screen pixels.
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            // A null texture unbinds stage 0, so the quad is drawn with its vertex colour.
            drawRectPrim(vertices, null);
        }

        // テクスチャの関数
        public void DrawTexture(DGTexture texture, CustomVertex.TransformedColoredTextured[] vertices)
        {
            // drawRectPrim shifts the vertices it is given, so the caller's array is drawn from a
            // copy and keeps its coordinates.
            drawRectPrim((CustomVertex.TransformedColoredTextured[])vertices.Clone(), texture.Texture);
        }

        // テクスチャの関数
        public void DrawTexture(DGTexture texture, int x, int y, Color color)
        {
            vertices[0].X = x;
            vertices[0].Y = y;
            // The quad is sized to the texture's full Width and Height, drawn 1:1 with UVs
            // spanning 0..1.
            vertices[1].X = x + texture.Width;
            vertices[1].Y = y;
            vertices[2].X = x;
            vertices[2].Y = y + texture.Height;
            vertices[3].X = x + texture.Width;
            vertices[3].Y = y + texture.Height;
            vertices[0].Tu = 0.0f;
            vertices[0].Tv = 0.0f;
            vertices[1].Tu = 1.0f;
            vertices[1].Tv = 0.0f;
            vertices[2].Tu = 0.0f;
            vertices[2].Tv = 1.0f;
            vertices[3].Tu = 1.0f;
            vertices[3].Tv = 1.0f;
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 切り取り描画
        public void DrawTexture(DGTexture texture, int areaNo, int x, int y, Color color)
        {
            // Picks a source rectangle by index from the texture's Area table; an index outside
            // that table fails here before anything is drawn.
            Rectangle area = texture.Area[areaNo];

            vertices[0].X = x;
            vertices[0].Y = y;
            vertices[1].X = x + area.Width;
            vertices[1].Y = y;
            vertices[2].X = x;
            vertices[2].Y = y + area.Height;
            vertices[3].X = x + area.Width;
            vertices[3].Y = y + area.Height;
            // UVs are the area's pixel edges divided by the texture size; an area at (32,0) of
            // size 16×16 in a 128×64 texture gives Tu 0.25 to 0.375 and Tv 0 to 0.25.
            vertices[0].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[0].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[1].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[1].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[2].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[2].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            vertices[3].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[3].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 回転描画
        public void DrawTexture(DGTexture texture, int x, int y, int rotationCenterX, int rotationCenterY, double angle, Color color)
        {
            vertices[0].X = x;
            vertices[0].Y = y;
            vertices[1].X = x + texture.Width;
            vertices[1].Y = y;
            vertices[2].X = x;
            vertices[2].Y = y + texture.Height;
            vertices[3].X = x + texture.Width;
            vertices[3].Y = y + texture.Height;

            double r, theta;
            for (int i = 0; i < 4; ++i)
            {
                // Each corner is turned into polar form around the rotation centre: r is its
                // distance, theta its angle.
                r = Math.Sqrt(Math.Pow(vertices[i].X - rotationCenterX, 2.0) + Math.Pow(vertices[i].Y - rotationCenterY, 2.0));
                // A corner exactly on the centre has r of 0, so theta is fixed to 0 and it stays
                // on the centre after rotation.
                if ((vertices[i].X == rotationCenterX) && (vertices[i].Y == rotationCenterY))
                {
                    theta = 0.0;
                }
                else
                {
                    theta = Math.Atan2(vertices[i].Y - rotationCenterY, vertices[i].X - rotationCenterX);
                }
                // Angle is in radians; since screen Y grows downward, a positive angle turns the
                // sprite clockwise on screen. With centre (0,0), corner (10,0) and angle π/2, the
                // corner moves to (0,10).
                theta += angle;
                vertices[i].X = rotationCenterX + (float)(Math.Cos(theta) * r);
                vertices[i].Y = rotationCenterY + (float)(Math.Sin(theta) * r);
            }

            // UVs are set after the rotation, so the whole texture stays mapped to the same
            // corners and turns with the quad.
            vertices[0].Tu = 0.0f;
            vertices[0].Tv = 0.0f;
            vertices[1].Tu = 1.0f;
            vertices[1].Tv = 0.0f;
            vertices[2].Tu = 0.0f;
            vertices[2].Tv = 1.0f;
            vertices[3].Tu = 1.0f;
            vertices[3].Tv = 1.0f;
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 切り取り付き回転描画
        public void DrawTexture(DGTexture texture, int areaNo, int x, int y, int rotationCenterX, int rotationCenterY, double angle, Color color)
        {
            // Same rotation as the previous overload, but the quad is sized to the chosen area
            // rather than to the whole texture.
            Rectangle area = texture.Area[areaNo];
            vertices[0].X = x;
            vertices[0].Y = y;
            vertices[1].X = x + area.Width;
            vertices[1].Y = y;
            vertices[2].X = x;
            vertices[2].Y = y + area.Height;
            vertices[3].X = x + area.Width;
            vertices[3].Y = y + area.Height;

            double r, theta;
            for (int i = 0; i < 4; ++i)
            {
                r = Math.Sqrt(Math.Pow(vertices[i].X - rotationCenterX, 2.0) + Math.Pow(vertices[i].Y - rotationCenterY, 2.0));
                if ((vertices[i].X == rotationCenterX) && (vertices[i].Y == rotationCenterY))
                {
                    theta = 0.0;
                }
                else
                {
                    theta = Math.Atan2(vertices[i].Y - rotationCenterY, vertices[i].X - rotationCenterX);
                }
                theta += angle;
                vertices[i].X = rotationCenterX + (float)(Math.Cos(theta) * r);
                vertices[i].Y = rotationCenterY + (float)(Math.Sin(theta) * r);
            }

            vertices[0].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[0].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[1].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[1].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[2].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[2].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            vertices[3].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[3].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 拡大縮小描画
        public void DrawTexture(DGTexture texture, Rectangle dest, Color color)
        {
            // The quad takes the destination rectangle's size, so the full texture is stretched or
            // shrunk to dest.Width by dest.Height.
            vertices[0].X = dest.X;
            vertices[0].Y = dest.Y;
            vertices[1].X = dest.X + dest.Width;
            vertices[1].Y = dest.Y;
            vertices[2].X = dest.X;
            vertices[2].Y = dest.Y + dest.Height;
            vertices[3].X = dest.X + dest.Width;
            vertices[3].Y = dest.Y + dest.Height;
            vertices[0].Tu = 0.0f;
            vertices[0].Tv = 0.0f;
            vertices[1].Tu = 1.0f;
            vertices[1].Tv = 0.0f;
            vertices[2].Tu = 0.0f;
            vertices[2].Tv = 1.0f;
            vertices[3].Tu = 1.0f;
            vertices[3].Tv = 1.0f;
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 拡大縮小描画
        public void DrawTexture(DGTexture texture, int areaNo, Rectangle dest, Color color)
        {
            // Combines the area UVs with a destination rectangle, scaling just the chosen area to
            // dest.
            Rectangle area = texture.Area[areaNo];
            vertices[0].X = dest.X;
            vertices[0].Y = dest.Y;
            vertices[1].X = dest.X + dest.Width;
            vertices[1].Y = dest.Y;
            vertices[2].X = dest.X;
            vertices[2].Y = dest.Y + dest.Height;
            vertices[3].X = dest.X + dest.Width;
            vertices[3].Y = dest.Y + dest.Height;
            vertices[0].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[0].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[1].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[1].Tv = (float)(area.Y) / (float)(texture.Height);
            vertices[2].Tu = (float)(area.X) / (float)(texture.Width);
            vertices[2].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            vertices[3].Tu = (float)(area.X + area.Width) / (float)(texture.Width);
            vertices[3].Tv = (float)(area.Y + area.Height) / (float)(texture.Height);
            for (int i = 0; i < 4; ++i)
            {
                vertices[i].Z = 0.0f;
                vertices[i].Color = color.ToArgb();
                vertices[i].Rhw = 1.0f;
            }
            drawRectPrim(vertices, texture.Texture);
        }

        // 文字列の関数
        public void DrawNum(DGFont font, int num, int x, int y, int space, Color color)
        {
            // Digits are drawn through DrawString, so the font's Area entries are looked up by
            // each digit's character code.
            DrawString(font, num.ToString(), x, y, space, color);
        }

        // 文字列の関数
        public void DrawString(DGFont font, string str, int x, int y, int space, Color color)
        {
            int drawX = x;
            for (int i = 0; i < str.Length; ++i)
            {
                // The character code is used directly as the index into the font's Area and Width
                // tables.
                int n = str[i];
                // The first code outside 0..CharacterNum−1 stops the loop, so it and every
                // character after it are skipped while earlier ones stay drawn.
                if ((n < 0) || (n >= font.CharacterNum))
                {
                    return;
                }
                DrawTexture(font.Texture, n, drawX, y, color);
                // The pen advances by that glyph's width plus space; with a glyph 10 pixels wide
                // and space 2, the next character starts 12 pixels to the right.
                drawX += font.Width[n];
                drawX += space;
            }
        }

        // テクスチャの掛かった長方体を書く関数
        private void drawRectPrim(CustomVertex.TransformedColoredTextured[] verts, Texture texture)
        {
            // Without a device nothing is drawn and the vertices are left unshifted.
            if (device == null) return;

            // Every vertex is moved 24 pixels down here, below the window's menu strip, in the
            // array that was passed in.
            for (int i = 0; i < verts.Length; i++)
                verts[i].Y += 24;

            // Binds the texture, or unbinds stage 0 for null, before the draw that uses it.
            device.SetTexture(0, texture);

            // Lock with offset 0 and size 0 covers the whole buffer; the first four vertices
            // written become the quad.
            using (GraphicsStream vbStream = vertexBuffer.Lock(0, 0, 0))
            {
                vbStream.Write(verts);
                vertexBuffer.Unlock();
            }
            device.SetStreamSource(0, vertexBuffer, 0);
            device.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
            // Two triangles from four strip vertices: 0-1-2 and 1-2-3, which together fill the
            // rectangle.
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

        public void Clear(Color color)
        {
            // デバイスがない。
            if (device == null) return;

            // Clears colour to the given value, depth to 1.0 (farthest) and stencil to 0.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, color, 1.0f, 0);
        }
        public void BeginScene()
        {
            // デバイスがない。
            if (device == null) return;

            // Draw calls belong between BeginScene and EndScene in the same frame.
            device.BeginScene();
        }

        public void EndScene()
        {
            // デバイスがない。
            if (device == null) return;

            device.EndScene();
        }

        public void Present()
        {
            // デバイスがない。
            if (device == null) return;

            // Shows the finished back buffer in the window passed to the constructor.
            device.Present();
        }

        // 破棄
        public void Dispose()
        {
            // バーテックスバッファの破棄
            if (vertexBuffer != null)
                vertexBuffer.Dispose();

            // デバイスの破棄
            if (device != null)
                device.Dispose();

            // Stops the finalizer from running Dispose again once the Direct3D objects have been
            // released; the buffer is released before the device that created it.
            GC.SuppressFinalize(this);
        }
    }
}
