/*
 * A relay route that links at most two gateways and, given one of them, returns the gateway on the
 * other side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 中継点(gatewayは2つまでくっつく)。
public class RouteRelay : Route 
{
	// ゲートウェイ
	public List<RouteGateway> gateways = new List<RouteGateway>();
	
	//--------------------------------------------
	// 初期化
	//--------------------------------------------
	public override void Init( Manager m )
	{
		// Only the first Init sets up the relay; later calls keep its gateways.
		if ( this.m == null ){
			base.Init(m);
			type = Route.Type.Relay;
			gateways.Clear();
		}
	}
	
	//--------------------------------------------
	// ゲートウェイ
	//--------------------------------------------
	// 接続(リレールートは2つまで)
	public bool SetGateway( RouteGateway gateway )
	{
		if ( gateways.Count < 2 ){
			gateways.Add(gateway);
			return true;
		}
		Utils.Error("Already registered Two Gateways");
		return false;
	}

	// 指定したゲートウェイの反対側を取得
	public RouteGateway GetGateway( RouteGateway gateway )
	{
		// Any gateway other than the first gets the first one back. Both entries must exist, or
		// indexing [1] fails.
		return gateways[0]==gateway ? gateways[1] : gateways[0];
	}
}
