/*
 * Joins one territory to a partner gateway in another territory and spreads knowledge of node
 * purposes across them. AddNode and RemoveNode hand a node to the partner. The partner records or
 * drops null entries for each of the node's purposes and then relays the call through the other
 * gateways of its own territory. A gateway does not relay to itself, and it skips any gateway
 * whose partner lies in the same territory as its own partner. Relaying stops where the receiving
 * gateway's territory equals the invoker. The door helpers toggle door_territory when it is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouteGateway : Route {
	public Territory territory;
	public RouteGateway connect_gateway;
	public RouteRelay relay_node;

	// 家の敷地としてドア操作する必要があるテリトリー
	public Territory door_territory;

	
	public override void Init(Manager m) {
		base.Init(m);
		this.type = Type.Gateway;
		// The optional relay node gets the same Manager and a back-reference to this gateway.
		if (relay_node != null) {
			relay_node.Init(m);
			relay_node.SetGateway(this);
		}
	}

	// ノードを追加
	public void AddNode(RouteNode node, Territory invoker) {
		if (connect_gateway != null) {
			connect_gateway.AddNodeNotify(node, invoker);
		}
	}

	// 外部からの追加通知
	private void AddNodeNotify(RouteNode node, Territory invoker) {
		// A notice that has come back into the invoker's own territory is ignored, which ends the
		// relay.
		if (invoker != territory) {
			foreach (var u in node.units) {
				if (!this.Contains(u.purpose, u.id)) {
					// A null value marks the purpose as reachable through this gateway, without
					// storing a next node or action.
					PurposeToUnit.Add((int)u.purpose, null);
				}
			}
			// 違うテリトリーにも通知する
			foreach (RouteGateway g in territory.gateways) {
				// 背後のゲートウェイ、循環するゲートウェイには送らない
				if (g != this && connect_gateway.territory != g.connect_gateway.territory) {
					g.AddNode(node, invoker);
				}
			}
		}
	}

	// ノードを削除
	public void RemoveNode(RouteNode node, Territory invoker) {
		if (connect_gateway != null) {
			connect_gateway.RemoveNodeNotify(node, invoker);
		}
	}

	// 外部からの削除通知
	private void RemoveNodeNotify(RouteNode node, Territory invoker) {
		if (invoker != territory) {
			foreach (var u in node.units) {
				if (this.Contains(u.purpose, u.id)) {
					// Removal goes by purpose only, so it drops the entry whatever id it was
					// reached with.
					PurposeToUnit.Remove((int)u.purpose);
				}
			}
			// 違うテリトリーにも通知する
			foreach (RouteGateway g in territory.gateways) {
				// 背後のゲートウェイには送らない
				if (g != this && connect_gateway.territory != g.connect_gateway.territory) {
					g.RemoveNode(node, invoker);
				}
			}
		}
	}
	// ループ防止機構
	public RouteGateway ConnectGateway() {
		return connect_gateway;
	}

	// 閉じるべきドアのテリトリーがあるか
	public bool HasDoorTerritory() {
		return door_territory != null;
	}
	public void OpenDoor() {
		if (door_territory != null) {
			door_territory.OpenDoor(true);
		}
	}
	public void CloseDoor() {
		if (door_territory != null) {
			door_territory.OpenDoor(false);
		}
	}
}
