/*
 * Pairs an effect parameter with its semantic enum, resolved once at construction through
 * EffectParameterSemanticManager, which must already be created; an unregistered semantic name
 * throws.
 */
using Microsoft.Xna.Framework.Graphics;

namespace RenderLib
{
    internal sealed class EffectParameterInfo
    {
        public EffectParameterInfo(EffectParameter effect_param)
        {
            mEffectParameter = effect_param;
            mSemantic = EffectParameterSemanticManager.Instance.GetSemantic(effect_param.Semantic);
        }

        public EffectParameterSemantic Semantic
        {
            get { return mSemantic; }
        }

        public EffectParameter EffectParameter
        {
            get { return mEffectParameter; }
        }

        EffectParameterSemantic mSemantic;
        EffectParameter mEffectParameter;
    }
}
