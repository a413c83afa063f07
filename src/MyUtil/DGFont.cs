/*
 * Wraps a DGTexture as a 128-character bitmap font and keeps each character's width and height
 * beside the texture's area data; Dispose releases the texture and also runs from the finalizer.
 */
using System.Drawing;

namespace MyUtil
{
    class DGFont
    {
        /// <summary>
        /// Sizes both the texture's area table and the width and height arrays.
        /// </summary>
        private const int characterNum = 128;
        private DGTexture texture;
        public DGTexture Texture { get { return texture;  } }
        public int CharacterNum { get { return characterNum; } }
        public int[] Width { get { return width; } }
        public int[] Height { get { return height; } }

        private int[] width = new int[characterNum];
        private int[] height = new int[characterNum];

        public DGFont()
        {
            texture = new DGTexture();
            texture.InitArea(characterNum);
        }
        ~DGFont()
        {
            Dispose();
        }

        public bool LoadTexture(string filename)
        {
            return texture.LoadTexture(filename);
        }
        public bool LoadTexture(string filename, Color colorKey)
        {
            return texture.LoadTexture(filename, colorKey);
        }
        public bool SetArea(int c, int x, int y, int width, int height)
        {
            if (!texture.SetArea(c, x, y, width, height))
            {
                return false;
            }

            // Reached only when the texture accepted the area; the parameters shadow the fields,
            // so the arrays are reached through the properties.
            Width[c] = width;
            Height[c] = height;

            return true;
        }

        public void Dispose()
        {
            texture.Dispose();
            // Keeps the finalizer from calling Dispose again after an explicit call.
            System.GC.SuppressFinalize(this);
        }
    }
}
