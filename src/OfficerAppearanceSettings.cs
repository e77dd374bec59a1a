/*
 * Holds the officer names and the sprite libraries for bodies (one list per side), heads and four
 * hair colours, loaded from Resources at "Settings/OfficersAppearance". OfficerAppearance stores
 * only indices into these lists. Its side-based constructor draws them at random through
 * Config.officersSettings, FillSprites resolves them into sprites for a given side and rank, and
 * Write with the reader constructor persists them behind a version number. Saved indices keep
 * their meaning only while the lists keep their order and length, because FillSprites indexes them
 * directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "OfficersAppearance", menuName = "Asset/Settings/Officer Appearance")]
public class OfficerAppearanceSettings : ScriptableObject
{
    public const int MAX_SPRITES = 9;

    /// <summary>
    /// MaxSize counts the colours and serves as the exclusive upper bound when a hair colour is
    /// drawn. The first four values must match the cases in GetHairs.
    /// </summary>
    public enum EHairColor
    {
        White,
        Blond,
        Red,
        Black,
        MaxSize
    }

    //Types of appearance -------------------------------------------------------------------------
    [Serializable]
    public class BodyAppearance
    {
        public Sprite captainSprite;
        public Sprite majorSprite;
        public Sprite ltColonelSprite;
        public Sprite colonelSprite;

        public Sprite brigadierGeneralSprite;
        public Sprite majorGeneralSprite;
        public Sprite ltGeneralSprite;

        /// <summary>
        /// Only the seven listed ranks have a sprite. Any other value, None included, throws.
        /// </summary>
        public Sprite BodyForRank(EOfficerRank rank)
        {
            switch (rank)
            {
                case EOfficerRank.Captain:
                    return captainSprite;
                case EOfficerRank.Major:
                    return majorSprite;
                case EOfficerRank.LtColonel:
                    return ltColonelSprite;
                case EOfficerRank.Colonel:
                    return colonelSprite;
                case EOfficerRank.BrigadierGeneral:
                    return brigadierGeneralSprite;
                case EOfficerRank.MajorGeneral:
                    return majorGeneralSprite;
                case EOfficerRank.LtGeneral:
                    return ltGeneralSprite;
            }
            throw new Exception("Unknown rank " + rank);
        }
    }
    [Serializable]
    public class HeadAppearance
    {
        public List<Sprite> headSprites = new List<Sprite>();
        public List<Sprite> noseSprites = new List<Sprite>();
        public List<Sprite> mouthSprites = new List<Sprite>();
        public List<Sprite> eyesSprites = new List<Sprite>();
    }
    [Serializable]
    public class Hairs
    {
        public List<Sprite> mustacheSprites = new List<Sprite>();
        public List<Sprite> beardSprites = new List<Sprite>();
        public List<Sprite> hairsSprites = new List<Sprite>();
    }
    [Serializable]
    public class OfficerAppearance
    {
        /// <summary>
        /// Written first by Write, and the reader constructor accepts only this exact value.
        /// </summary>
        private const ushort VERSION = 1;

        //Body
        public int bodyInd = 0;

        //Heads
        //HeadType
        public int headTypeInd = 0;
        //Nose
        public int noseInd = 0;
        //Mouth
        public int mouthInd = 0;
        //Eyes
        public int eyesInd = 0;
        //Head
        public int headInd = 0;

        //Hairs
        public int hairsColorInd = 0;
        //Beard
        public int mustacheInd = 0;
        public int beardInd = 0;
        //hairs
        public int hairsInd = 0;

        /// <summary>
        /// Unity's integer Random.Range excludes the maximum, so each index falls in [0, Count).
        /// The head type is drawn before head, nose, mouth and eyes, because those indices refer to
        /// that head type's own lists. The hair colour is drawn before the mustache, beard and hair
        /// indices for the same reason.
        /// </summary>
        public OfficerAppearance(ESide side)
        {
            bodyInd = Random.Range(0, Config.officersSettings.GetBodiesForSide(side).Count);

            headTypeInd = Random.Range(0, Config.officersSettings.heads.Count);
            HeadAppearance headApperance = Config.officersSettings.heads[headTypeInd];
            headInd = Random.Range(0, headApperance.headSprites.Count);
            noseInd = Random.Range(0, headApperance.noseSprites.Count);
            mouthInd = Random.Range(0, headApperance.mouthSprites.Count);
            eyesInd = Random.Range(0, headApperance.eyesSprites.Count);

            hairsColorInd = Random.Range(0, (int)EHairColor.MaxSize);

            var hairs = Config.officersSettings.GetHairs(hairsColorInd);
            mustacheInd = Random.Range(0, hairs.mustacheSprites.Count);
            beardInd = Random.Range(0, hairs.beardSprites.Count);
            hairsInd = Random.Range(0, hairs.hairsSprites.Count);
        }

        /// <summary>
        /// Copies all ten index fields, so the copy resolves to the same sprites.
        /// </summary>
        public OfficerAppearance(OfficerAppearance cloneObject)
        {
            this.bodyInd = cloneObject.bodyInd;
            this.noseInd = cloneObject.noseInd;
            this.mouthInd = cloneObject.mouthInd;
            this.eyesInd = cloneObject.eyesInd;
            this.mustacheInd = cloneObject.mustacheInd;
            this.beardInd = cloneObject.beardInd;
            this.hairsInd = cloneObject.hairsInd;
            this.hairsColorInd = cloneObject.hairsColorInd;
            this.headInd = cloneObject.headInd;
            this.headTypeInd = cloneObject.headTypeInd;
        }

        /// <summary>
        /// Reads a ushort version before anything else. Only VERSION is loaded, and any other value
        /// throws.
        /// </summary>
        public OfficerAppearance(System.IO.BinaryReader r)
        {
            ushort version = r.ReadUInt16();
            switch (version)
            {
                case VERSION:
                    LoadCurrent(r);
                    break;
                default:
                    throw new Exception("Not supported save version " + version);
            }
        }

        /// <summary>
        /// Writes a ushort version, then ten Int32 values. This order, with hairsColorInd before
        /// hairsInd and headTypeInd before headInd, must stay identical to LoadCurrent or loaded
        /// fields will be swapped.
        /// </summary>
        public virtual void Write(System.IO.BinaryWriter w)
        {
            w.Write(VERSION);
            w.Write(bodyInd);
            w.Write(noseInd);
            w.Write(mouthInd);
            w.Write(eyesInd);
            w.Write(mustacheInd);
            w.Write(beardInd);
            w.Write(hairsColorInd);
            w.Write(hairsInd);
            w.Write(headTypeInd);
            w.Write(headInd);
        }

        /// <summary>
        /// Mirrors the field order of Write exactly.
        /// </summary>
        private void LoadCurrent(System.IO.BinaryReader r)
        {
            bodyInd = r.ReadInt32();
            noseInd = r.ReadInt32();
            mouthInd = r.ReadInt32();
            eyesInd = r.ReadInt32();
            mustacheInd = r.ReadInt32();
            beardInd = r.ReadInt32();
            hairsColorInd = r.ReadInt32();
            hairsInd = r.ReadInt32();
            headTypeInd = r.ReadInt32();
            headInd = r.ReadInt32();
        }

        /// <summary>
        /// Resolves the stored indices against the current settings. Side and rank come from the
        /// caller rather than from stored state, and rank affects only the body sprite. The list is
        /// cleared first, then receives eight sprites in a fixed order: body, head, eyes, nose,
        /// mouth, beard, mustache, hair.
        /// </summary>
        public void FillSprites(List<Sprite> sprites, ESide side, EOfficerRank rank)
        {
            HeadAppearance headApperance = Config.officersSettings.heads[headTypeInd];
            BodyAppearance bodyAppearance = Config.officersSettings.GetBodiesForSide(side)[bodyInd];
            Hairs hairs = Config.officersSettings.GetHairs(hairsColorInd);

            sprites.Clear();
            sprites.Add(bodyAppearance.BodyForRank(rank));
            sprites.Add(headApperance.headSprites[headInd]);
            sprites.Add(headApperance.eyesSprites[eyesInd]);
            sprites.Add(headApperance.noseSprites[noseInd]);
            sprites.Add(headApperance.mouthSprites[mouthInd]);
            sprites.Add(hairs.beardSprites[beardInd]);
            sprites.Add(hairs.mustacheSprites[mustacheInd]);
            sprites.Add(hairs.hairsSprites[hairsInd]);
        }
    }

    [Header("Names")]
    public string[] names;
    public string[] surnames;

    [Header("Hairs sprites")]
    public Hairs whiteHairs;
    public Hairs blondHairs;
    public Hairs redHairs;
    public Hairs blackHairs;

    [Header("Body sprites")]
    public List<BodyAppearance> southBodySprites = new List<BodyAppearance>();
    public List<BodyAppearance> northBodySprites = new List<BodyAppearance>();

    [Header("Heads sprites")] public
    List<HeadAppearance> heads = new List<HeadAppearance>();

    //Public methods -------------------------------------------------------------------------------
    public static OfficerAppearanceSettings Load()
    {
        OfficerAppearanceSettings settings = Resources.Load<OfficerAppearanceSettings>("Settings/OfficersAppearance");
        return settings;
    }

    /// <summary>
    /// Sides other than South and North throw.
    /// </summary>
    public List<BodyAppearance> GetBodiesForSide(ESide side)
    {
        switch (side)
        {
            case ESide.South:
                return southBodySprites;
            case ESide.North:
                return northBodySprites;
        }
        throw new Exception("Unknown side " + side);
    }
    /// <summary>
    /// Any entry can be chosen, because the integer Random.Range excludes its upper bound.
    /// </summary>
    public string GetRandomName()
    {
        return names[Random.Range(0, names.Length)];
    }
    public string GetRandomSurname()
    {
        return surnames[Random.Range(0, surnames.Length)];
    }

    public Hairs GetHairs(EHairColor color)
    {
        return GetHairs((int)color);
    }

    /// <summary>
    /// Indices outside the four colours return null.
    /// </summary>
    public Hairs GetHairs(int colorInd)
    {
        switch ((EHairColor)colorInd)
        {
            case EHairColor.White:
                return whiteHairs;
            case EHairColor.Blond:
                return blondHairs;
            case EHairColor.Red:
                return redHairs;
            case EHairColor.Black:
                return blackHairs;
        }
        return null;
    }
}
