/*
 * Numbers the chunk kinds 0 to 25, with GBSP_CHUNK_END set apart at 0xFFFF. Every value is
 * explicit, so inserting a member does not renumber the rest, but changing a number changes which
 * chunk an integer maps to when cast.
 */
namespace Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP
{
    public enum ChunkType
    {
        GBSP_CHUNK_HEADER = 0,
        GBSP_CHUNK_MODELS = 1,
        GBSP_CHUNK_NODES = 2,
        GBSP_CHUNK_BNODES = 3, //G1 only
        GBSP_CHUNK_LEAFS = 4,
        GBSP_CHUNK_CLUSTERS = 5,
        GBSP_CHUNK_AREAS = 6,
        GBSP_CHUNK_AREA_PORTALS = 7,
        GBSP_CHUNK_LEAF_SIDES = 8,
        GBSP_CHUNK_PORTALS = 9,
        GBSP_CHUNK_PLANES = 10,
        GBSP_CHUNK_FACES = 11,
        GBSP_CHUNK_LEAF_FACES = 12,
        GBSP_CHUNK_VERT_INDEX = 13,
        GBSP_CHUNK_VERTS = 14,
        GBSP_CHUNK_RGB_VERTS = 15,
        GBSP_CHUNK_ENTDATA = 16,
        GBSP_CHUNK_TEXINFO = 17,
        GBSP_CHUNK_TEXTURES = 18,
        GBSP_CHUNK_TEXDATA = 19,
        GBSP_CHUNK_LIGHTDATA = 20,
        GBSP_CHUNK_VISDATA = 21,
        GBSP_CHUNK_SKYDATA = 22,
        GBSP_CHUNK_PALETTES = 23, //24 bit palette (required 24bit textures)
        GBSP_CHUNK_MOTIONS = 24,
        GBSP_CHUNK_BEZIER = 25,
        GBSP_CHUNK_END = 0xFFFF
    }
}
