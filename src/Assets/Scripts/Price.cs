/*
 * Static price tables, read by index, for furniture, clothes, storage upgrades, extra part-timers,
 * crepes, drinks and areas. Sale prices are a fifth of the buy price, with integer division. Init
 * checks that each furniture row has as many prices as Furniture.MAX lists for that type.
 */
using UnityEngine;
using System.Collections.Generic;

public class Price : MonoBehaviour
{
	/// <summary>
	/// One row per furniture type, in Furniture.Type order; the position in a row is the furniture
	/// id.
	/// </summary>
	private static readonly List<int>[] BuyFurniturePrices = new List<int>[]{
		new List<int> {200, 800, 1500, 500, 400, 300, 300, 300, 300, 300 }, // 照明器具
		new List<int> {300, 200, 200, 500, 500, 600, 700, 400, 400, 400, 400, 400 }, // 家電
		new List<int> {500, 500, 1000, 300, 200, 200, 300, 200, 400, 200, 100, 300, 300, 300, 300, 300 }, // キッチン関連
		new List<int> {200, 400, 400, 600, 600, 500, 250, 250, 250, 250, 250 }, // 棚
		new List<int> {30, 40 }, // 門関連
		new List<int> {600, 100, 100, 200, 1000, 400, 500, 600, 600, 600, 600, 600 }, // テーブル・イス
		new List<int> {200, 200, 600, 400, 300, 300, 300, 300, 300 }, // エアコン
		new List<int> {500, 1000, 800, 1000, 400, 400, 400, 400, 400, 400, 400 }, // おじぎ待合
		new List<int> {300, 300, 500, 1000, 1000, 600, 400, 500, 450, 400, 400, 400, 400, 400 }, // そでき家具
		new List<int> {300, 300, 300, 300, 300, 1000, 150, 200, 100, 100, 200, 200, 600 } // ベンチとか
	};

	private static readonly int[] BuyClothesHeadPrices = new int[]{ 100, 200, 150, 100, 250, 200, 300, 600, 150, 200, 350, 50, 50, 250, 350, 200, 250, 400, 200, 400, 300, 500, 250, 350, 350, 400, 450, 300, 500, 500, 500, 500
		};

	private static readonly int[] BuyClothesTopsPrices = new int[]{ 100, 300, 100, 200, 100, 200, 100, 100, 150, 100, 300, 150, 500, 400, 350, 400, 300, 300, 400, 500, 400, 450, 200, 450
		};

	private static readonly int[] BuyClothesBottomsPrices = new int[]{

		};

	/// <summary>
	/// Indexed by storage level, where level 0 costs nothing.
	/// </summary>
	private static readonly int[] BuyStorageFurniturePrice = new int[]{ 0, 100, 3000, 10000, 50000 };

	private static readonly int[] BuyStorageClothesPrice = new int[]{ 0, 1000, 10000, 50000 };

	/// <summary>
	/// Indexed by how many part-timers were already added; 15 prices.
	/// </summary>
	private static readonly int[] BuyAddParttimerPrice = new int[]{ 200, 500, 1000, 1300, 1600, 2000, 3000, 4000, 5000, 10000, 12000, 15000, 20000, 25000, 30000 };

	private static readonly int[] BuyCrepePrice = new int[]{ 10, 15, 20, 20, 25 };
	private static readonly int[] BuyDrinkPrice = new int[]{ 5, 5, 10, 10, 15, 15 };

	private static readonly int[] BuyNextAreaPrice = new int[]{ 0, 3000, 10000, 30000, 100000 };

	public static void Init()
	{
		for(int i = 0; i < BuyFurniturePrices.Length; ++i)
		{
			// Only the row length is checked; it is reported through Utils.Error and does not
			// stop.
			if(BuyFurniturePrices[i].Count != Furniture.MAX[i])
			{
				Utils.Error("BuyFurniturePrices Error. furniture=" + (Furniture.Type)i);
			}
		}
	}

	public static int BuyFurniture(Furniture.Type type, int id)
	{
		return BuyFurniturePrices[(int)type][id];
	}

	public static int SalesFurniture(Furniture.Type type, int id)
	{
		// Integer division rounds down, e.g. 1500 gives 300 and 30 gives 6.
		return BuyFurniturePrices[(int)type][id] / 5;
	}

	public static int BuyClothes(Clothes.Type type, int id)
	{
		// Head and Tops use their own tables; every other type reads the bottoms table.
		return type == Clothes.Type.Head ? BuyClothesHeadPrices[id] : (type == Clothes.Type.Tops ? BuyClothesTopsPrices[id] : BuyClothesBottomsPrices[id]);
	}

	public static int SalesClothes(Clothes.Type type, int id)
	{
		int price = (type == Clothes.Type.Head ? BuyClothesHeadPrices[id] : (type == Clothes.Type.Tops ? BuyClothesTopsPrices[id] : BuyClothesBottomsPrices[id]));
		// Same rule as furniture, e.g. a 250 head item sells for 50.
		return price / 5;
	}

	public static int BuyFurnitureStorage(int level)
	{
		return BuyStorageFurniturePrice[level];
	}

	public static int BuyClothesStorage(int level)
	{
		return BuyStorageClothesPrice[level];
	}

	public static int BuyAddParttimer(int count)
	{
		return BuyAddParttimerPrice[count];
	}

	public static int BuyCrepe(Data.eFoodType type)
	{
		return BuyCrepePrice[(int)type];
	}

	public static int BuyDrink(Data.DrinkType type)
	{
		return BuyDrinkPrice[(int)type];
	}

	public static int BuyNextArea(Data.AreaData.eArea area)
	{
		return BuyNextAreaPrice[(int)area];
	}
}
