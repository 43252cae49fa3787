using UnityEngine;
using Wellezo.Poker.Commands;

namespace Wellezo.Poker.UI
{
    /// <summary>
    /// Shows a texture in gray, to mark it as not available, by drawing it with the grayscale
    /// shader; Undo puts the texture's own shader back.
    /// </summary>
    public class SwapToGrayscaleShader : ReversibleOperation
    {
        public const string GrayscaleShaderName = "Unlit/Transparent Colored Grayscale";

        private readonly UITexture texture;
        private Shader originalShader;

        public SwapToGrayscaleShader(UITexture texture)
        {
            this.texture = texture;
        }

        public void Do()
        {
            originalShader = texture.shader;
            texture.shader = Shader.Find(GrayscaleShaderName);
        }

        public void Undo()
        {
            if (texture != null)
            {
                texture.shader = originalShader;
            }
        }
    }
}
