/*
 * Holds a character's current goal: a purpose with its id, a destination, the waypoint list
 * leading there, and an expire counter. SetPurpose replaces the goal and empties the waypoints,
 * which are then added one by one. Removing a waypoint also counts expire down, and -1 stands for
 * no expiry as set by Clear. Static helpers group purposes into harvesting and plate cooking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Target {
	// 経由地点に寄る際の目的
	public enum Purpose {
		None = -1,
		Wagon,
		Cooking,
		Lunch,
		Catering,
		Flyers,
		Makeover,
		Sleep,
		Sitting,
		Shower,
		CrepeWait,
		CrepeBuy_1,
		CrepeEating,
		CateringBikeOff,
		CateringBikeOn,
		CateringArrive,
		DeliveryBikeOff,
		DeliveryBikeOn,
		DeliveryArrive,
		CateringDeliveryStart,
		BikeOn,
		HarvestStrawberry,
		HarvestBanana,
		HarvestGrape,
		HarvestFish,
		HarvestMushroom,
		ExitHarvest,
		CustomerEnter,
		CrepeBuy_2,
		FlyerPoint,
		FlyerGate_1,
		FlyerGate_2,
		Chase,
		AnonymousEnter,
		AnonymousConnectEnter,
		AnonymousExit,
		AnonymousConnectExit,
		CrepeBuy_3,
		Plate_1,
		Plate_2,
		Plate_3,
		Trash,
		Villa,
		Storage,
		TutorialFinished,
		PuzzleMainEnter,
		PuzzleCustomerEnter,
		PuzzleWagon,
		PuzzleCustomerWait_1,
		PuzzleCustomerWait_2,
		PuzzleCustomerWait_3,
		PurchaseJobsStand_0,
		PurchaseJobsStand_1,
		PurchaseJobsStand_2,
		Max
	}
	// 目的地
	public Vector2 distination;

	// 目的
	public Purpose purpose = Purpose.None;

	// 一意なID
	public Route.SpecificID id = global::Route.SpecificID.None;

	// 経路
	public List<Vector2> route = new List<Vector2>();

	// キャラクターを取っておく有効カウント
	public int expire = -1;

	// コンストラクタ
	public Target() {
	}

	// 目的と経路をクリア
	public void Clear() {
		purpose = Purpose.None;
		id = global::Route.SpecificID.None;
		distination = Vector2.zero;
		route.Clear();
		expire = -1;
	}

	// 経路だけクリア
	public void RouteClear() {
		route.Clear();
	}

	// 目的を設定、経路もクリアする
	public void SetPurpose(Purpose purpose, Route.SpecificID id, Vector2 distination, int expire) {
		this.purpose = purpose;
		this.id = id;
		this.distination = distination;
		this.expire = expire;
		RouteClear();
	}

	// 経路に追加
	public void Add(Vector2 pos) {
		route.Add(pos);
	}

	// 指定経路を削除
	public void Remove(int index) {
		route.RemoveAt(index);
		// Only a positive expire counts down, so it stops at 0 and -1 stays unchanged; with expire
		// 2, two removals leave 0.
		if (expire > 0) {
			expire -= 1;
		}
	}

	// 経路数
	public int RouteCount() {
		return route.Count;
	}

	// 指定経路の座標
	public Vector2 Route(int index) {
		return route[index];
	}

	// 目的地の座標か
	public bool IsThereLastPos(Vector2 pos) {
		// Positions within 0.01 units of the destination count as arrival.
		return Vector2.Distance(pos, distination) < 0.01f;
	}

	// 収穫している
	public static bool IsHarvest(Purpose purpose) {
		// True for the five Harvest purposes; ExitHarvest is not included.
		return purpose == Purpose.HarvestStrawberry
			|| purpose == Purpose.HarvestBanana
			|| purpose == Purpose.HarvestGrape
			|| purpose == Purpose.HarvestFish
			|| purpose == Purpose.HarvestMushroom;
	}

	// 料理している
	public static bool IsCooking(Purpose purpose) {
		// True only for the three plate purposes.
		return purpose == Purpose.Plate_1 || purpose == Purpose.Plate_2 || purpose == Purpose.Plate_3;
	}
}
