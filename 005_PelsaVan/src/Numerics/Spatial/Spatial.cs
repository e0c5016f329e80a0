/*
 * Declares two enums for 3-D space: SpatialIndex names the three axes, and SpatialRotateFlip gives
 * one integer code to each combination of quarter or half turns and axis flips. Many names share
 * one code when they describe the same result. SpatialRotateFlip has no Flags attribute and its
 * codes are not bit sums, so codes are compared whole, not OR-ed together.
 */
namespace PelsaVan.Numerics.Spatial
{
    //軸の種類
    /// <summary>
    /// 空間の軸を指定します。
    /// </summary>
    public enum SpatialIndex
    {
        /// <summary>
        /// Axis values run 0, 1, 2 in X, Y, Z order.
        /// </summary>
        X = 0,
        Y = 1,
        Z = 2,
    }

    //反転種類
    /// <summary>
    /// 左を0ビットとした、ビット配置で指定したものを反転させる。
    /// </summary>
    public enum SpatialRotateFlip
    {
        //反転指定(Z回転 → Y回転 → X回転【RotateZYX】で計算)

        //反転
        None = 0,
        /// <summary>
        /// A half turn about one axis is the same as flipping the other two axes, so every pure
        /// flip code also names several rotate-plus-flip pairs; all three aliases of None here are
        /// 0.
        /// </summary>
        RotateZ180FlipXY = 0,
        RotateX180FlipYZ = 0,
        RotateY180FlipZX = 0,

        //反転Z
        FlipZ = 14,
        RotateZ180FlipXYZ = 14,
        RotateX180FlipY = 14,
        RotateY180FlipX = 14,


        /// <summary>
        /// Among the pure flip codes (even values 0 to 14), XOR of two codes gives the code for
        /// doing both flips: FlipX (4) ^ FlipY (6) = 2 = FlipXY, and FlipXY (2) ^ FlipZ (14) = 12 =
        /// FlipXYZ. OR does not work, since FlipX | FlipY is 6, which is FlipY.
        /// </summary>
        FlipX = 4,
        RotateZ180FlipY = 4,
        RotateX180FlipXYZ = 4,
        RotateY180FlipZ = 4,

        FlipY = 6,
        RotateZ180FlipX = 6,
        RotateX180FlipZ = 6,
        RotateY180FlipXYZ = 6,

        //反転XY
        FlipXY = 2,
        /// <summary>
        /// RotateZ180 equals FlipXY (2), RotateX180 equals FlipYZ (8), and RotateY180 equals FlipZX
        /// (10).
        /// </summary>
        RotateZ180 = 2,
        RotateX180FlipZX = 2,
        RotateY180FlipYZ = 2,

        //反転ZX
        FlipZX = 10,
        RotateZ180FlipYZ = 10,
        RotateX180FlipXY = 10,
        RotateY180 = 10,

        //反転YZ
        FlipYZ = 8,
        RotateZ180FlipZX = 8,
        RotateX180 = 8,
        RotateY180FlipXY = 8,

        //反転XYZ
        FlipXYZ = 12,
        RotateZ180FlipZ = 12,
        RotateX180FlipX = 12,
        RotateY180FlipY = 12,


        //反転指定(Z回転 → Y回転 → X回転【RotateZYX】で計算)
        //Z090
        RotateZ090 = 1,
        /// <summary>
        /// Quarter turns about Z take odd values 1 to 15. A 270-degree turn is a 90-degree turn
        /// plus a half turn, so each RotateZ270 name equals a RotateZ090 name with an XY flip added
        /// or removed, as paired here.
        /// </summary>
        RotateZ270FlipXY = 1,

        RotateZ270 = 3,
        RotateZ090FlipXY = 3,

        RotateZ090FlipX = 5,
        RotateZ270FlipY = 5,

        RotateZ270FlipX = 7,
        RotateZ090FlipY = 7,

        RotateZ090FlipZ = 15,
        RotateZ270FlipXYZ = 15,

        RotateZ270FlipZ = 13,
        RotateZ090FlipXYZ = 13,

        RotateZ090FlipZX = 11,
        RotateZ270FlipYZ = 11,

        RotateZ270FlipZX = 9,
        RotateZ090FlipYZ = 9,

        //X090
        RotateX090 = 16,
        /// <summary>
        /// Quarter turns about X take even values 16 to 30, and quarter turns about Y take even
        /// values 32 to 46. They are paired the same way: RotateX270FlipYZ equals RotateX090 (16)
        /// because the added YZ flip is the X half turn.
        /// </summary>
        RotateX270FlipYZ = 16,

        RotateX270 = 24,
        RotateX090FlipYZ = 24,

        RotateX090FlipY = 22,
        RotateX270FlipZ = 22,

        RotateX270FlipY = 30,
        RotateX090FlipZ = 30,

        RotateX090FlipX = 20,
        RotateX270FlipXYZ = 20,

        RotateX270FlipX = 28,
        RotateX090FlipXYZ = 28,

        RotateX090FlipXY = 18,
        RotateX270FlipZX = 18,

        RotateX270FlipXY = 26,
        RotateX090FlipZX = 26,

        //Y090
        RotateY090 = 32,
        RotateY270FlipZX = 32,

        RotateY270 = 42,
        RotateY090FlipZX = 42,

        RotateY090FlipZ = 46,
        RotateY270FlipX = 46,

        RotateY270FlipZ = 36,
        RotateY090FlipX = 36,

        RotateY090FlipY = 38,
        RotateY270FlipXYZ = 38,

        RotateY270FlipY = 44,
        RotateY090FlipXYZ = 44,

        RotateY090FlipYZ = 40,
        RotateY270FlipXY = 40,

        RotateY270FlipYZ = 34,
        RotateY090FlipXY = 34,

        //反転指定(X回転 → Y回転 → Z回転【RotateXYZ】で計算)
        RotateYZX = 41,
        RotateYZXFlipX = 45,
        RotateYZXFlipXY = 43,
        RotateYZXFlipXYZ = 37,
        RotateYZXFlipY = 47,
        RotateYZXFlipYZ = 33,
        RotateYZXFlipZ = 39,
        RotateYZXFlipZX = 35,
        /// <summary>
        /// RotateZXY codes are the odd values 17 to 31, and RotateYZX codes are the odd values 33
        /// to 47; no other group uses these values.
        /// </summary>
        RotateZXY = 17,
        RotateZXYFlipX = 21,
        RotateZXYFlipXY = 19,
        RotateZXYFlipXYZ = 29,
        RotateZXYFlipY = 23,
        RotateZXYFlipYZ = 25,
        RotateZXYFlipZ = 31,
        RotateZXYFlipZX = 27,
        /// <summary>
        /// The RotateYXZ, RotateXZY and RotateZYX names reuse codes from the groups above:
        /// RotateYXZ is 5 like RotateZ090FlipX, RotateXZY is 22 like RotateX090FlipY, and RotateZYX
        /// is 46 like RotateY090FlipZ. Enum.ToString on such a value may return either name.
        /// </summary>
        RotateYXZ = 5,
        RotateYXZFlipX = 1,
        RotateYXZFlipXY = 7,
        RotateYXZFlipXYZ = 9,
        RotateYXZFlipY = 3,
        RotateYXZFlipYZ = 13,
        RotateYXZFlipZ = 11,
        RotateYXZFlipZX = 15,
        RotateXZY = 22,
        RotateXZYFlipX = 18,
        RotateXZYFlipXY = 20,
        RotateXZYFlipXYZ = 26,
        RotateXZYFlipY = 16,
        RotateXZYFlipYZ = 30,
        RotateXZYFlipZ = 24,
        RotateXZYFlipZX = 28,
        RotateZYX = 46,
        RotateZYXFlipX = 42,
        RotateZYXFlipXY = 44,
        RotateZYXFlipXYZ = 34,
        RotateZYXFlipY = 40,
        RotateZYXFlipYZ = 38,
        RotateZYXFlipZ = 32,
        RotateZYXFlipZX = 36,
    }

}
