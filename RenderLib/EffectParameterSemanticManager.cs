/*
 * Maps the first 12 EffectParameterSemantic values to the hash codes of their names and back, so
 * an effect parameter's semantic string can be turned into the enum. Create must run before
 * Instance is used; the constructor fills both tables. Lookups by hash or by name throw
 * KeyNotFoundException when no registered name has that hash.
 */
using System.Collections.Generic;

namespace RenderLib
{
    internal sealed class EffectParameterSemanticManager
    {
        private static EffectParameterSemanticManager mInstance;

        private readonly int[] mSemanticHashes;
        private readonly Dictionary<int, EffectParameterSemantic> mSemanticEnums;

        public static void Create()
        {
            mInstance = new EffectParameterSemanticManager();
        }

        public static EffectParameterSemanticManager Instance
        {
            get { return mInstance; }
        }

        private EffectParameterSemanticManager()
        {
            // Must match the count in PopulateSemanticHashesAndEnums; it sizes the array indexed
            // by enum value.
            int num_semantics = 12;
            mSemanticHashes = new int[num_semantics];
            mSemanticEnums = new Dictionary<int, EffectParameterSemantic>(num_semantics);
            PopulateSemanticHashesAndEnums();
        }

        private void PopulateSemanticHashesAndEnums()
        {
            int num_semantics = 12;
            for (int i = 0; i < num_semantics; i++)
            {
                EffectParameterSemantic semantic = (EffectParameterSemantic)i;
                int hash = semantic.ToString().GetHashCode();
                mSemanticHashes[i] = hash;
                mSemanticEnums[hash] = semantic;  // add hash-enum pair to dictionary
            }
        }

        public int GetSemanticHash(EffectParameterSemantic semantic)
        {
            // Indexes by the enum's numeric value, so only values 0 to 11 are valid here.
            return mSemanticHashes[(int)semantic];
        }

        public EffectParameterSemantic GetSemantic(int string_hash)
        {
            return mSemanticEnums[string_hash];
        }

        public EffectParameterSemantic GetSemantic(string semantic_name)
        {
            return mSemanticEnums[semantic_name.GetHashCode()];
        }

        public EffectParameterHandlerType GetParameterHandlerType(EffectParameterSemantic semantic)
        {
            EffectParameterHandlerType type = EffectParameterHandlerType.None;
            // Relies on enum order: every semantic numbered at or below ViewportSize is handled by
            // RenderLib, and all later ones get None.
            if (semantic <= EffectParameterSemantic.ViewportSize)
                type = EffectParameterHandlerType.RenderLib;
            return type;
        }
    }
}
