using UnityEngine;

/// <summary>
/// Drop調整用実験
/// </summary>
[AddComponentMenu("Scripts/Ui/appDropParamBehavior")]
public class appDropParamBehavior : MonoBehaviour
{
    //==============================================================
    // 子の設定項目定義
    //==============================================================
    #region DropBehavior Parameters

    public appDropItemFactory.CreateParam.CreateType dropType;

    /// <summary>
    /// Dropの弾みの速度Y最低値
    /// </summary>
    public float velYMin = 8.0f;

    /// <summary>
    /// Dropの弾みの速度Y最高値
    /// </summary>
    public float velYMax = 11.0f;

    /// <summary>
    /// 弾みの速度X最高値
    /// </summary>
    public float velX = 1.5f;

    /// <summary>
    /// 落下時の重力倍率
    /// </summary>
    public float gravityRate = 1.5f;

    /// <summary>
    /// Drop弾みのロス
    /// </summary>
    public Vector3 lossAtReflect = new Vector3(1.0f, 0.6f, 1.0f);

    /// <summary>
    /// Drop弾み回数
    /// </summary>
    public int boundCnt = 2;

    /// <summary>
    /// Dropのタッチ許容範囲
    /// </summary>
    public float touchAllowDist = 1.0f;

    /// <summary>
    /// Dropのタッチ可能回数
    /// </summary>
    public int touchMaxCnt = 5;

    /// <summary>
    /// Dropの生成時間
    /// </summary>
    public float dropCreateTime = 2.0f;     // Drop生成にかかる時間
    //==============================================================
    /// <summary>
    /// 大きい単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int largeCoinMin = 10;

    /// <summary>
    /// 中の単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int middleCoinMin = 10;

    /// <summary>
    /// 小さい単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int smallCoinMin = 30;

    /// <summary>
    /// 大きい単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int largeCoinValue = 100;
    
    /// <summary>
    /// 中の単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int middleCoinValue = 50;

    /// <summary>
    /// 小さい単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int smallCoinValue = 10;

    /// <summary>
    /// 大きい単位のサイズ
    /// </summary>
    public float largeCoinSize = 1.9f;
    
    /// <summary>
    /// 中の単位のサイズ
    /// </summary>
    public float middleCoinSize = 1.7f;

    /// <summary>
    /// 小さい単位のサイズ
    /// </summary>
    public float smallCoinSize = 1.3f;
    //==============================================================
    /// <summary>
    /// 大きい単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int largeCrystalSMin = 4;

    /// <summary>
    /// 中の単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int middleCrystalSMin = 10;

    /// <summary>
    /// 小さい単位の最低ライン (要素　少ーー＞多)
    /// </summary>
    public int smallCrystalSMin = 10;

    /// <summary>
    /// 大きい単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int largeCrystalSValue = 8;
    
    /// <summary>
    /// 中の単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int middleCrystalSValue = 3;

    /// <summary>
    /// 小さい単位の表す数値 (要素　少ーー＞多)
    /// </summary>
    public int smallCrystalSValue = 1;

    /// <summary>
    /// 大きい単位のサイズ
    /// </summary>
    public float largeCrystalSSize = 1.0f;
    
    /// <summary>
    /// 中の単位のサイズ
    /// </summary>
    public float middleCrystalSSize = 1.0f;

    /// <summary>
    /// 小さい単位のサイズ
    /// </summary>
    public float smallCrystalSSize = 1.0f;
    #endregion

    /// <summary>
    /// 実際に生成するCoinの量
    /// </summary>
    /// <param name="total">合計値</param>
    /// <returns></returns>
    public int[] CalcDropCoinAmount(int total)
    {
        // リストの深さ
        int numDepth = 3;

        // The three arrays are indexed large, middle, small. Each returned slot holds a currency
        // amount, not a pickup count, so dividing by the matching value gives the number of
        // pickups.
        int[] minIndex = new int[] { largeCoinMin, middleCoinMin, smallCoinMin };
        int[] coinValue = new int[] { largeCoinValue, middleCoinValue, smallCoinValue };
        int[] coins = new int[3] { 0, 0, 0 };

        // Each pass first fills the minimum lines from small to large, then from large to small,
        // and repeats while more than one small unit is left. With the defaults, a total of 1000
        // gives small 300 (30x10), middle 500 (10x50) and large 200 (2x100), and ends at [200,
        // 500, 300].
        while (total > coinValue[coinValue.Length - 1])
        {
            for (int i = numDepth - 1; i >= 0; i--)
            {
                int value = minIndex[i];

                // If the full minimum line no longer fits, take only as many whole units as fit.
                // Integer division drops the remainder, which the next tier or the final small
                // top-up picks up.
                if (total < (value * coinValue[i]))
                    value = total != 0 ? total / coinValue[i] : 0;

                coins[i] += coinValue[i] * value;
                total -= coinValue[i] * value;
                
            }
            for (int i = 0; i < numDepth; i++)
            {
                int value = minIndex[i];

                if (total < (value * coinValue[i]))
                    value = total / coinValue[i];

                coins[i] += coinValue[i] * value;
                total -= coinValue[i] * value;
            }
        }
        // Anything left at or below one small unit goes to the small slot as is. This lets the
        // small slot hold a value that is not a multiple of smallCoinValue, and the slot sums
        // still always equal the input total.
        if (total > 0)
        {
            coins[coins.Length - 1] += total;
            total = 0;
        }

        return coins;
    }

    /// <summary>
    /// 実際に生成するCoinの量
    /// </summary>
    /// <param name="total">合計値</param>
    /// <returns></returns>
    public int[] CalcDropCrystalShardAmount(int total)
    {
        // リストの深さ
        int numDepth = 3;

        int[] minIndex = new int[] { largeCrystalSMin, middleCrystalSMin, smallCrystalSMin };
        int[] crystalSValue = new int[] { largeCrystalSValue, middleCrystalSValue, smallCrystalSValue };
        int[] crystalS = new int[3] { 0, 0, 0 };

        // Unlike the coin split, this is a single pass from small to large with no repeat. Any
        // amount above the large minimum line ends up in the small slot. With the defaults, 50
        // gives small 10, middle 30 and large 8 (one unit, since 10 < 4x8), plus 2 left over, so
        // the result is [8, 30, 12].
        for (int i = numDepth - 1; i >= 0; i--)
        {
            int value = minIndex[i];

            if (total < (value * crystalSValue[i]))
                value = total != 0 ? total / crystalSValue[i] : 0;

            crystalS[i] += crystalSValue[i] * value;
            total -= crystalSValue[i] * value;

        }

        // The leftover is added to the small slot so the three slots always sum to the input
        // total.
        if (total > 0)
        {
            crystalS[crystalS.Length - 1] += total;
            total = 0;
        }

        return crystalS;
    }
}
