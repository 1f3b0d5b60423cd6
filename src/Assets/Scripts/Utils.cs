/*
 * Static helpers for a Unity game: bounded random values and weighted picks, millisecond-stamped
 * logging and tick-based timing, Animator and legacy Animation playback, 2D geometry with
 * two-decimal rounding, hierarchy walks that gather components or set layers and sorting orders,
 * reflection-based copying, XML and binary serialization, and a periodic FPS logger. Many helpers
 * build on one another. Corner rounds its edges with Ceil3rd and finds its nearest edge point with
 * Nearest(A, B, P). SetOrderInLayer and SetLayer fill their lists through the recursive SetList.
 * ExportData and ImportData use Serialize and Deserialize with matching file names. The FPS fields
 * are static state shared by every ShowFps call, which expects one call per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Being a static class lets this type hold the extension methods below, such as Pause, SetPosition
/// and CheckAdd.
/// </summary>
public static class Utils {
#region 値を取得
	/// <summary>
	/// 指定の範囲内の乱数を取得する
	/// </summary>
	public class MinMax {
		public int min;
		/// <summary>
		/// -1 is a sentinel meaning no range: Get then returns min unchanged.
		/// </summary>
		public int max = -1;
		/// <summary>
		/// A reversed range only logs a warning; the values are stored as given.
		/// </summary>
		public MinMax(int min, int max = -1) {
			this.min = min;
			this.max = max;
			if(max != -1 && min > max) {
				Debug.LogWarning("Warning min > max : min=" + min + " max=" + max);
			}
		}

		public int Get() {
			if(max == -1) {
				return min;
			}
			// The int overload of Random.Range excludes max, so MinMax(2, 5) yields 2, 3 or 4.
			return UnityEngine.Random.Range(min, max);
		}
	};
	#endregion

#region 値を出力
	public static void Log(object message) {
		// Only the millisecond component of the clock (0 to 999) is appended, not a full
		// timestamp.
		Debug.Log(message + " t:" + System.DateTime.Now.Millisecond);
	}

	public static void Error(object message) {
		Debug.LogError(message + " t:" + System.DateTime.Now.Millisecond);
		// Quit is requested after logging; inside the Unity editor Application.Quit has no effect,
		// so play continues there.
		Application.Quit();
	}

	/// <summary>
	/// Returns DateTime ticks (100 ns units), meant to be passed back to EndMeasure.
	/// </summary>
	public static long StartMeasure() {
		return System.DateTime.Now.Ticks;
	}

	public static void EndMeasure(long starttime) {
		// There are 10,000,000 ticks per second, so the logged value is seconds: a 15,000,000-tick
		// gap logs 1.5.
		float t = ((System.DateTime.Now.Ticks - starttime) );
		Log("Time : " + ((t / 10000000.0f)));
	}

	/// <summary>
	/// 桁数を返す
	/// </summary>
	public static int Digit(int num) {
		// For positive input, floor(log10)+1 counts the digits: 999 gives 2.9996 → 2+1 = 3, and
		// 1000 gives 3+1 = 4; zero is special-cased to 1.
		return num == 0 ? 1 : (int)Mathf.Log10(num) + 1;
	}
	#endregion

	#region 値を取得
	/// <summary>
	/// Counts every descendant but not obj itself: a root with two children, one of which has three
	/// children, returns 3 + 2 = 5.
	/// </summary>
	public static int GetObjectCount(GameObject obj) {
		int count = 0;
		foreach(Transform child in obj.transform) {
			count += GetObjectCount(child.gameObject);
		}
		count += obj.transform.childCount;
		return count;
	}

	public static Color Color(float r, float g, float b, float a) {
		// r, g and b are taken on a 0–255 scale, while alpha is passed through already on the 0–1
		// scale.
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a);
	}

	public static float Per(float num, float denom) {
		// The ratio is capped at 1 but not floored, and a zero denominator is treated as 1:
		// Per(3,4)=0.75, Per(5,4)=1, Per(0,0)=1 because 0 >= 0.
		return num >= denom ? 1.0f : num / (denom == 0.0f ? 1.0f : denom);
	}

	public static bool IsPlaying(Animator animator) {
		// Reads layer 0 and a float parameter "Speed" that the Animator controller must define; a
		// state counts as finished once normalizedTime reaches 1, which for a looping state
		// happens after its first pass.
		if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f || animator.GetFloat("Speed") == 0.0f) {
			return false;
		}
		return true;
	}

	public static bool IsReversePlaying(Animator animator) {
		// Mirror of IsPlaying for backward playback: the state counts as running while
		// normalizedTime is still above 0.
		if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 0.0f || animator.GetFloat("Speed") == 0.0f) {
			return false;
		}
		return true;
	}
	#endregion

	#region アニメーション系
	public static void Play(UnityEngine.Animation anim, string name, float speed = 1.0f) {
		// A negative speed starts at normalized time 1 so the clip runs backward from its end; a
		// positive speed starts at 0.
		Play(anim, name, speed, (speed < 0.0f) ? 1.0f : 0.0f);
	}

	public static void Play(UnityEngine.Animation anim, string name, float speed, float normalized_time) {
		// Speed and time must be set before Play so the clip starts from the requested point.
		anim[name].speed = speed;
		anim[name].normalizedTime = normalized_time;
		anim.Play(name);
		// Storing the played clip in anim.clip lets Pause() without a name and Restart() act on it
		// later.
		anim.clip = anim[name].clip;
	}

	/// <summary>
	/// Does nothing when the object is inactive in the hierarchy. Rebind and the disable/enable
	/// toggle reset the Animator before the new state starts, and "Speed" is the same parameter
	/// IsPlaying, Stop and Restart read or write.
	/// </summary>
	private static void play(Animator self, string name, float speed, float start_frame) {
		if(self.gameObject.activeInHierarchy) {
			self.Rebind();
			self.enabled = false;
			self.enabled = true;
			self.SetFloat("Speed", speed);
			// start_frame is used as a normalized time on layer 0 (0 = start, 1 = end), not a
			// frame number.
			self.Play(name, 0, start_frame);
		}
	}

	/// <summary>
	/// アニメーションを再生する
	/// </summary>
	public static void Play(Animator self, string name, float speed = 1.0f) {
		play(self, name, speed, 0.0f);
	}

	public static void Reverse(Animator self, string name, float speed) {
		// Speed is negated and playback starts at normalized time 1, so callers pass a positive
		// speed.
		play(self, name, -speed, 1.0f);
	}

	/// <summary>
	/// アニメーションを再生する
	/// </summary>
	public static void Play(Animator self, string name, float speed, float start_frame) {
		play(self, name, speed, start_frame);
	}

	public static void Reverse(Animator self, string name, float speed, float start_frame) {
		// As with the shorter overload, callers pass a positive speed and it is negated here.
		play(self, name, -speed, start_frame);
	}

	/// <summary>
	/// アニメーションを停止
	/// </summary>
	public static void Stop(Animator self) {
		// Only the Speed parameter changes, so the current state and its time are kept; Restart
		// later resumes at speed 1 whatever the earlier speed was.
		self.SetFloat("Speed", 0.0f);
	}

	public static void Restart(Animator self) {
		self.SetFloat("Speed", 1.0f);
	}

	/// <summary>
	/// アニメーションを停止
	/// </summary>
	public static void Pause(this Animation self, string clip_name = null) {
		// Without a name this falls back to the clip stored by Play(Animation, ...); if there is
		// neither a name nor a stored clip, nothing happens.
		if(clip_name == null && self.clip != null) {
			self[self.clip.name].speed = 0.0f;
		}
		else if(clip_name != null) {
			self[clip_name].speed = 0.0f;
		}
	}

	public static void Restart(this Animation self, float speed = 1.0f) {
		// Depends on self.clip being set, as Play(Animation, ...) does.
		self[self.clip.name].speed = speed;
	}

	public static void Sample(UnityEngine.Animation anim, string name, float speed, float normalized_time) {
		anim[name].speed = speed;
		anim[name].normalizedTime = normalized_time;
		// Sample applies the pose at the given time immediately without starting playback.
		anim.Sample();
	}
	#endregion

	public static GameObject Load(string path, Transform t) {
		// Loads from a Resources folder path. Passing false to Instantiate makes the copy keep the
		// prefab's local position relative to t.
		GameObject obj = Resources.Load(path) as GameObject;
		GameObject new_obj = (GameObject)GameObject.Instantiate(obj, t, false);
		// Copying the prefab name drops the "(Clone)" suffix Instantiate adds.
		new_obj.name = obj.name;
		return new_obj;
	}

	public static string SecToMinute(int sec) {
		// 125 gives "02:05"; minutes are not wrapped at 60, so 3725 gives "62:05".
		string ret = (sec / 60).ToString().PadLeft(2, '0') + ":";
		ret += (sec % 60).ToString().PadLeft(2, '0');
		return ret;
	}

	public static int ReminderTime(long start_time, int limit_time) {
		long now_time = System.DateTime.Now.Ticks;
		// Integer division truncates elapsed seconds: with limit 60 and 12.9 s elapsed, dis is 12
		// and 48 is returned. The result is clamped at 0 once the limit has passed.
		long dis = ((now_time - start_time) / 10000000L);
		if(limit_time < dis) {
			return 0;
		}
		return (int)(limit_time - dis);
	}

	public static float ReminderTime(long start_time, float limit_time) {
		long now_time = System.DateTime.Now.Ticks;
		// Ticks / 10,000 gives milliseconds and the next line turns them into fractional seconds:
		// 12.9 s elapsed against a 60 s limit returns 47.1, clamped at 0.
		float dis = ((now_time - start_time) / 10000.0f);
		dis /= 1000.0f;
		if(limit_time < dis) {
			return 0.0f;
		}
		return (limit_time - dis);
	}

	public static Color Alpha(this Color c, float a) {
		return new Color(c.r, c.g, c.b, a);
	}
	#region 座標系
	public static Color Lerp(Color from, Color to, float per) {
		// per weights from, not to: per 1 returns from and per 0 returns to, the reverse argument
		// order of Color.Lerp.
		return (from * per) + (to * (1.0f - per));
	}

	/// <summary>
	/// Integer quotient with a floor of 1: Round(7, 10) = 1 and Round(25, 10) = 2.
	/// </summary>
	public static int Round(int value, int t) {
		if(value < t) {
			return 1;
		}
		else {
			return value / t;
		}
	}

	/// <summary>
	/// 小数点第３位で四捨五入
	/// </summary>
	public static float Ceil3rd(float value) {
		// Scales by 100, rounds to the nearest integer and scales back, so the result has two
		// decimals: 1.236 → 123.6 → 124 → 1.24. CeilToInt does not change a value Round has
		// already made whole.
		return Mathf.CeilToInt(Mathf.Round(value * 100.0f)) / 100.0f;
	}

	public static Vector3 Ceil3rd(Vector3 vec) {
		// Only x and y are rounded; z passes through unchanged.
		return new Vector3(Ceil3rd(vec.x), Ceil3rd(vec.y), vec.z);
	}

	/// <summary>
	/// 小数点第３位以下切り上げ
	/// </summary>
	public static float Ceil3rdUp(float value) {
		// s is the fraction left in value*1000, so only digits beyond the third decimal trigger
		// the extra 0.01 step away from zero.
		float s = Mathf.Abs((value * 1000.0f) % 1.0f);
		value += (s > 0.0f ? (Mathf.Sign(value) * 0.01f) : 0.0f);
		// Traced: 1.2341 → s≈0.1 → 1.2441 → (int)124.41 = 124 → 1.24. For -1.2341, the step
		// subtracts 0.01 and the int cast truncates toward zero, giving -1.24.
		return Ceil3rd((int)(value * 100) / 100.0f);
	}

	public static Vector3 Ceil3rdUp(Vector3 vec) {
		return new Vector3(Ceil3rdUp(vec.x), Ceil3rdUp(vec.y), vec.z);
	}

	// from点からto点への角度0.0f 〜360.0f
	public static float GetAngle(Vector3 from, Vector3 to) {
		float dx = to.x - from.x;
		float dy = to.y - from.y;
		float rad = Mathf.Atan2(dy, dx);
		float degree = (rad * Mathf.Rad2Deg);
		// Atan2 gives -180..180 degrees and adding 360 before the modulo maps it to [0, 360): a
		// target straight below gives -90 → 270. Only x and y are used.
		return (degree + 360) % 360;
	}

	public static float GetTurnAngle(float angle) {
		// 90 gives 270 and 270 gives 450 % 360 = 90; a negative input stays negative, because %
		// keeps the sign in C#.
		float ang = angle + 180.0f;
		return ang % 360.0f;
	}

	public static float ConvToTheta(float angle) {
		// Converts degrees to radians using 3.14 for pi, so 180 maps to 3.14.
		return angle / 180.0f * 3.14f;
	}

	public static float DeltaAngle(float a1, float a2) {
		// Absolute shortest difference, from 0 to 180: (350, 10) gives 20.
		return Mathf.Abs(Mathf.DeltaAngle(a1, a2));
	}

	public static Vector2 GetTargetPos(Vector3 from, float dis, float angle) {
		float theta = Utils.ConvToTheta(angle);
		// Uses the same convention as GetAngle, degrees counted from +x toward +y, and only the x
		// and y of from.
		return new Vector2(dis * Mathf.Cos(theta) + from.x, dis * Mathf.Sin(theta) + from.y);
	}

	/// <summary>
	/// 最小距離を求める
	/// </summary>
	public static Vector2 Nearest(Vector2 A, Vector2 B, Vector2 P) {
		// Projects P onto segment AB: rate = (AB·AP)/|AB|², clamped to the endpoints. With A(0,0),
		// B(10,0) and P(4,3), rate is 0.4 and H is (4,0); P(-2,5) gives rate -0.2 and returns A.
		Vector2 AP = P - A;
		Vector2 AB = B - A;
		float ABAP = AB.x * AP.x + AB.y * AP.y; // 内積
		float ABAB = AB.x * AB.x + AB.y * AB.y;
		float rate = ABAP / ABAB;
		if(rate < 0) {
			// 始点
			return A;
		}
		if(rate == 0.0f) {
			return A;
		}
		else if(rate == 1.0f) {
			return B;
		}
		else if(rate > 1) {
			// 終点
			return B;
		}
		// 垂線
		Vector2 H = new Vector2(A.x + rate * AB.x, A.y + rate * AB.y); // 垂線の交点
		return H;
	}
	#endregion

#region コンポーネント系
	public static void SortByOrderInLayer(this List<Renderer> list) {
		// Ascending by sortingOrder; the comparison subtracts the two orders.
		list.Sort((a, b) => {
			return a.sortingOrder - b.sortingOrder;
		});
	}

	/// <summary>
	/// Always returns null, so a caller can write field = Utils.StopCoroutine(this, field) and
	/// clear its handle in the same statement.
	/// </summary>
	public static Coroutine StopCoroutine(MonoBehaviour mono, Coroutine coroutine) {
		if(coroutine != null) {
			mono.StopCoroutine(coroutine);
		}
		return null;
	}

	/// <summary>
	/// Stopping the previous handle first keeps at most one instance alive per stored handle;
	/// callers must store the returned handle.
	/// </summary>
	public static Coroutine RunCoroutine(MonoBehaviour mono, IEnumerator routine, Coroutine coroutine) {
		StopCoroutine(mono, coroutine);
		return mono.StartCoroutine(routine);
	}
#endregion

#region オブジェクト系
	/// <summary>
	/// The child count is captured first because it shrinks as children are destroyed.
	/// </summary>
	public static void DestoryChildren(this Transform transform) {
		if(transform.childCount > 0) {
			int count = transform.childCount;
			for(int i = 0; i < count; i++) {
				// DestroyImmediate detaches each child at once, so the next child shifts to index
				// 0.
				Transform child = transform.GetChild(0);
				GameObject.DestroyImmediate(child.gameObject);
			}
		}
	}
#endregion

#region リスト系
	/// <summary>
	/// Gathers obj's own Renderer and every descendant Renderer, then renumbers them consecutively
	/// from the base while keeping their relative order. With orders 5, 2, 9 and base 100, they
	/// become 101, 100, 102.
	/// </summary>
	public static void SetOrderInLayer(GameObject obj, int base_order_in_layer) {
		List<Renderer> list = new List<Renderer>();
		var renderer = obj.GetComponent<Renderer>();
		if(renderer != null) {
			list.Add(renderer);
		}
		SetList<Renderer>(obj.transform, list);
		// List.Sort is not stable, so renderers that share an order may come out in any relative
		// order.
		list.Sort((a, b) => {
			return a.sortingOrder - b.sortingOrder;
		});
		for(int i = 0; i < list.Count; i++) {
			list[i].sortingOrder = (base_order_in_layer + i);
		}
	}

	/// <summary>
	/// Transform is on every object, so obj and all its descendants get the layer.
	/// </summary>
	public static void SetLayer(GameObject obj, int layer) {
		List<Transform> list = new List<Transform>();
		list.Add(obj.transform);
		SetList<Transform>(obj.transform, list);
		for(int i = 0; i < list.Count; i++) {
			list[i].gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Depth-first walk of parent's descendants (not parent itself) that appends each child's T
	/// component. A child carrying any excluded type is skipped; its subtree is still walked when
	/// excluded_continue is true and pruned when it is false.
	/// </summary>
	public static void SetList<T>(Transform parent, List<T> list, bool excluded_continue = true, params System.Type[] excluded_types) {
		if(parent.childCount > 0) {
			foreach(Transform child in parent) {
				T component = child.GetComponent<T>();
				bool is_null = false;
				foreach(var type in excluded_types) {
					if(child.GetComponent(type) != null) {
						is_null = true;
						break;
					}
				}
				if(!is_null && component != null) {
					if(!component.Equals(default(T))) {
						list.Add(component);
					}
				}
				if(!is_null || excluded_continue) {
					SetList<T>(child.transform, list, excluded_continue, excluded_types);
				}
			}
		}
	}

	public static void CheckAdd<T>(this List<T> self, T element) {
		// Membership uses Equals through a linear IndexOf, so duplicates are skipped at O(n) per
		// add.
		if(self.IndexOf(element) == -1) {
			self.Add(element);
		}
	}
	#endregion

#region 位置系
	/// <summary>
	/// x,yで座標をセット
	/// </summary>
	public static void SetPosition(this Transform t, Vector2 pos) {
		// Keeps the current local z and replaces only x and y.
		t.localPosition = new Vector3(pos.x, pos.y, t.localPosition.z);
	}
	public static void SetPosition(this Transform t, Vector3 pos) {
		t.localPosition = pos;
	}
	/// <summary>
	/// ワールド座標を相対位置にセット
	/// </summary>
	/// <param name="position"></param>
	public static void WorldToLocalPosition(this Transform t, Vector2 position) {
		if(t.parent != null) {
			// InverseTransformPoint returns a Vector3, so the Vector3 overload runs and local z is
			// set from the transformed point. The parentless branch keeps the existing z.
			SetPosition(t, t.parent.InverseTransformPoint(position)); 
		}
		else {
			SetPosition(t, position);
		}
	}
	/// <summary>
	/// posに向かって移動する
	/// </summary>
	public static bool MoveTowards(this Transform t, Vector2 pos, float speed) {
		// Steps at most speed per call in local x/y. Ceil3rd gets a Vector2 and so takes its
		// Vector3 overload with z 0, which means local z is set to 0 here.
		SetPosition(t, Ceil3rd(Vector2.MoveTowards(t.localPosition, pos, speed)));
		// Because each step is rounded to hundredths, arrival is judged with a 0.01 tolerance
		// rather than exact equality.
		return Vector2.Distance(t.localPosition, pos) <= 0.01f;
	}

	/// <summary>
	/// ターゲットから最も近いベクター2を返す
	/// </summary>
	public static Vector2 Nearest(Vector2 target, List<Vector2> vectors) {
		// Pairs each index (in x) with its distance (in y), sorts by distance and returns the
		// closest vector. An empty list throws on list[0].
		List<Vector2> list = new List<Vector2>();
		for(int i = 0; i < vectors.Count; i++) {
			list.Add(new Vector2(i, Vector2.Distance(target, vectors[i])));
		}
		list.Sort((a, b) => {
			return a.y.CompareTo(b.y);
		});
		return vectors[(int)list[0].x];
	}
	#endregion

	/// <summary>
	///	検出確率
	/// </summary>
	/// <param name="percent">Percent.</param>
	public static bool DetectFromPercent(int percent) {
		return DetectFromPercent((float)percent);
	}
	public static bool DetectFromPercent(float percent) {
		int n = 0;
		// Counts the decimals in the text of percent to scale it to integers: 12.5 → n=1 → num 10
		// → per 1000 → x2 125, so Random.Range(0,1000) < 125 is true 12.5% of the time.
		if(percent.ToString().IndexOf(".") > 0) {
			n = percent.ToString().Split('.')[1].Length;
		}
		int num = (int)(Mathf.Pow(10, n));
		int per = 100 * num;
		int x2 = (int)(num * percent);
		// 0 is never hit and 100 is always hit.
		return UnityEngine.Random.Range(0, per) < x2;
	}

	/// <summary>
	/// Copies src's fields into the same-named fields of dst, recursing into nested objects.
	/// DeclaredOnly skips inherited fields. A null source value leaves the dst field untouched, and
	/// excluded_types is matched against each value's exact runtime type.
	/// </summary>
	public static void DeepCopy(this object src, object dst, params System.Type[] excluded_types){
		Type t1 = src.GetType();
		MemberInfo[] memberInfos = t1.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

		for(int i = 0; i < memberInfos.Length; i++){
			if(memberInfos[i].MemberType == MemberTypes.Field){
				// GetField(name) with default binding finds only public fields, so non-public
				// members listed above yield null and are skipped.
				var fieldInfo = src.GetType().GetField(memberInfos[i].Name);
				if(fieldInfo != null){
					System.Object o = fieldInfo.GetValue(src);
					if(o != null){
						if(Array.IndexOf(excluded_types, o.GetType()) == -1){
							Type t = o.GetType();
							// Value types (numbers, enums, structs) are assigned directly.
							if(t.IsValueType){
								FieldInfo dstInfo = dst.GetType().GetField(memberInfos[i].Name);
								dstInfo.SetValue(dst, o);
							}else if(t.IsArray && t.GetArrayRank() == 1){
								object dstInfo = dst.GetType().GetField(memberInfos[i].Name).GetValue(dst);
								int index = 0;
								foreach(System.Object ele in (Array)o){
									if(ele != null){
										object child_obj = ((Array)dstInfo).GetValue(index);
										if(child_obj == null){
											child_obj = System.Activator.CreateInstance(ele.GetType());
										}
										ele.DeepCopy(child_obj, excluded_types);
										((Array)dstInfo).SetValue(child_obj, index);
									}
									++index;
								}
							}else if(o.GetType() == typeof(string)){
								object dstInfo = dst.GetType().GetField(memberInfos[i].Name).GetValue(dst);
								dstInfo = DeepClone(o);
								dst.GetType().GetField(memberInfos[i].Name).SetValue(dst, dstInfo);
							}else if(o.GetType() == typeof(Sprite)){
								dst.GetType().GetField(memberInfos[i].Name).SetValue(dst, o);
							}else if(!t.IsGenericType){
								object dstInfo = dst.GetType().GetField(memberInfos[i].Name).GetValue(dst);
								if(dstInfo == null){
									dstInfo = System.Activator.CreateInstance(o.GetType());
								}
								o.DeepCopy(dstInfo, excluded_types);
								dst.GetType().GetField(memberInfos[i].Name).SetValue(dst, dstInfo);
							}else if(o.GetType().GetGenericTypeDefinition() == typeof(List<>)){
								var oList = (System.Collections.IList)o;
								var dstListObj = dst.GetType().GetField(memberInfos[i].Name).GetValue(dst);
								System.Collections.IList dstList = (System.Collections.IList)dstListObj;
								// Resizes dst to the source length, appending new instances of the
								// source elements' runtime types or removing from the end, before
								// copying element by element.
								if(oList.Count > dstList.Count){
									for(int j=dstList.Count; j < oList.Count; ++j){
										var srcTmp = System.Activator.CreateInstance(oList[j].GetType());
										dstList.Add(srcTmp);
									}
								}else if(oList.Count < dstList.Count){
									for(int j=dstList.Count-1; j >= oList.Count; --j){
										dstList.RemoveAt(j);
									}
								}
								for(int j=0; j < oList.Count; ++j){
									oList[j].DeepCopy(dstList[j], excluded_types);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Round-trips through BinaryFormatter to build an independent object graph; the type must be
	/// marked [Serializable], otherwise Serialize throws.
	/// </summary>
	public static T DeepClone<T>(this T src) {
		using(MemoryStream memoryStream = new MemoryStream()) {
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, src);
			memoryStream.Seek(0, SeekOrigin.Begin);
			return (T)binaryFormatter.Deserialize(memoryStream);
		}
	}

	/// <summary>
	/// Values of different enum types log a message and return false.
	/// </summary>
	public static bool HasFlag(this Enum self, Enum flag) {
		if(self.GetType() != flag.GetType()) {
			Log("Enum Type NG...");
			return false;
		}
		// Every bit of flag must be set: 0b0110 with flag 0b0010 is true, and a zero flag is
		// always true.
		ulong A = Convert.ToUInt64(self);
		ulong B = Convert.ToUInt64(flag);
		return (A & B) == B;
	}

	/// <summary>
	/// A marker with no members; as a PropertyAttribute, an editor property drawer can match it on
	/// enums and fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
	public sealed class EnumFlagsAttribute : PropertyAttribute { }

	public static int GetRandomIndex(params int[] weightTable){
		int sum = weightTable.Sum();
		// Draws 1..sum because the int Range excludes its maximum. With weights {5,3,2}, a draw of
		// 7 passes index 0 (5 < 7, leaving 2) and stops at index 1 since 3 >= 2.
		int prob = UnityEngine.Random.Range(1, sum + 1);
		int index = -1;
		for(int i=0; i < weightTable.Length; ++i){
			// A zero weight can never reach a draw of 1 or more, so it is never picked; -1 comes
			// back only when every weight is zero.
			if(weightTable[i] >= prob){
				index = i;
				break;
			}
			prob -= weightTable[i];
		}
		return index;
	}

	/// <summary>
	/// FileMode.Create overwrites any existing file; data is returned unchanged so the call can be
	/// chained. XmlSerializer needs a public type with a parameterless constructor.
	/// </summary>
	public static T Serialize<T>(string filename, T data){
		using(FileStream stream = new FileStream(filename, FileMode.Create)) {
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			serializer.Serialize(stream, data);
		}
		return data;
	}

	/// <summary>
	/// FileMode.Open throws if the file does not exist.
	/// </summary>
	public static T Deserialize<T>(string filename){
		using(FileStream stream = new FileStream(filename, FileMode.Open)) {
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			return (T)serializer.Deserialize(stream);
		}
	}

	/// <summary>
	/// Writes data as separate XML files into an "Analysis" folder beside the Assets folder.
	/// ImportData reads the same file names back, so the two methods must stay in sync.
	/// </summary>
	public static void ExportData(Data data){
		Data.Analysis analysis = new Data.Analysis();
		analysis.coin = data.coin;
		analysis.running_time = data.running_time;
		analysis.main_id = data.main_id;
		analysis.main_place = data.main_place;
		analysis.main_area = data.main_area;
		analysis.main_villa = data.main_villa;
		analysis.bgm_volume = data.bgm_volume;
		analysis.se_volume = data.se_volume;
		analysis.opening = data.opening;
		analysis.ending = data.ending;
		analysis.date_popular_food = data.date_popular_food;
		analysis.total_coin = data.total_coin;
		analysis.total_cusutomer = data.total_cusutomer;
		analysis.tap_dog = data.tap_dog;
		analysis.dress_up = data.dress_up;
		analysis.main_change = data.main_change;
		analysis.lang = data.lang;
		analysis.interstitial_count = data.interstitial_count;
		analysis.interstitial_on = data.interstitial_on;
		analysis.review = data.review;
		analysis.game_time = data.game_time;

		string dir = Application.dataPath + "/../Analysis/";
		if(Directory.Exists(dir)){
			string[] paths = Directory.GetFiles(dir);
			foreach(var path in paths){
				// The read-only attribute is cleared first so File.Delete can remove read-only
				// files.
				File.SetAttributes(path, FileAttributes.Normal);
				File.Delete(path);
			}
			// Only top-level files were removed, and a non-recursive Directory.Delete throws if
			// subfolders remain.
			Directory.Delete(dir);
		}
		if(Directory.Exists(dir) == false){
			Directory.CreateDirectory(dir);
		}
		// Each Serialize call writes to the path just appended here.
		List<string> filenames = new List<string>();
		filenames.Add(dir + "Data.xml");
		Utils.Serialize(filenames[filenames.Count-1], analysis);
		for(int i=0; i < data.worker.Count; ++i){
			filenames.Add(dir + "Worker_" + i + ".xml");
			Utils.Serialize(filenames[filenames.Count-1], data.worker[i]);
		}
		// Exactly five store entries are written, so store_data must hold at least five.
		for(int i=0; i < 5; ++i){
			filenames.Add(dir + "StoreData_" + i + ".xml");
			Utils.Serialize(filenames[filenames.Count-1], data.store_data[i]);
		}
		filenames.Add(dir + "FarmData.xml");
		Utils.Serialize(filenames[filenames.Count-1], data.farm_data);
		filenames.Add(dir + "ShopData.xml");
		Utils.Serialize(dir + "ShopData.xml", data.shop_data);
		filenames.Add(dir + "FurnitureStock.xml");
		Utils.Serialize(dir + "FurnitureStock.xml", data.furniture_stock);
		filenames.Add(dir + "ClothesStock.xml");
		Utils.Serialize(dir + "ClothesStock.xml", data.clothes_stock);
		filenames.Add(dir + "MissionData.xml");
		Utils.Serialize(dir + "MissionData.xml", data.missioin_data);
		filenames.Add(dir + "LayoutFurnitureData.xml");
		Utils.Serialize(dir + "LayoutFurnitureData.xml", data.layout_furniture_data);
		Log("Finished export data.");
	}

	public static void ImportData(Data data){
		Data.Analysis analysis = new Data.Analysis();
		string dir = Application.dataPath + "/../Analysis/";
		analysis = Utils.Deserialize<Data.Analysis>(dir+"Data.xml");
		data.coin = analysis.coin;
		data.running_time = analysis.running_time;
		data.main_id = analysis.main_id;
		data.main_place = analysis.main_place;
		data.main_area = analysis.main_area;
		data.main_villa = analysis.main_villa;
		data.bgm_volume = analysis.bgm_volume;
		data.se_volume = analysis.se_volume;
		data.opening = analysis.opening;
		data.ending = analysis.ending;
		data.date_popular_food = analysis.date_popular_food;
		data.total_coin = analysis.total_coin;
		data.total_cusutomer = analysis.total_cusutomer;
		data.tap_dog = analysis.tap_dog;
		data.dress_up = analysis.dress_up;
		data.main_change = analysis.main_change;
		data.lang = analysis.lang;
		data.interstitial_count = analysis.interstitial_count;
		data.interstitial_on = analysis.interstitial_on;
		data.review = analysis.review;
		data.game_time = analysis.game_time;

		// One file is read per existing worker entry, so data.worker must already have as many
		// entries as were exported; extra files are ignored and a missing one throws.
		for(int i=0; i < data.worker.Count; ++i){
			data.worker[i] = Utils.Deserialize<Data.Worker>(dir+"Worker_"+i+".xml");
		}
		// Reads the same five store files ExportData writes.
		for(int i=0; i < 5; ++i){
			data.store_data[i] = Utils.Deserialize<Data.StoreData>(dir+"StoreData_"+i+".xml");
		}
		data.farm_data = Utils.Deserialize<Data.FarmData>(dir+"FarmData.xml");
		data.shop_data = Utils.Deserialize<Data.ShopData>(dir+"ShopData.xml");
		data.furniture_stock = Utils.Deserialize<Data.FurnitureStock>(dir+"FurnitureStock.xml");
		data.clothes_stock = Utils.Deserialize<Data.ClothesStock>(dir+"ClothesStock.xml");
		data.missioin_data = Utils.Deserialize<Data.MissionData>(dir+"MissionData.xml");
		data.layout_furniture_data = Utils.Deserialize<Data.LayoutFurnitureData>(dir+"LayoutFurnitureData.xml");
		Log("Finished import data.");
	}

#region フレームレートチェック用
	//一秒ごとのフレーム更新用
	static float m_fps = 0;             //FPS
	/// <summary>
	/// Seconds since the last FPS log line.
	/// </summary>
	static float fps_time = 0;
	//FPSの算出間隔
	[SerializeField]
	static float m_updateInterval = 0.5f;
	//FPSの平均値を算出するためにそれぞれを加算する変数
	static float m_accum = 0;           //FPS Frame ratioの累計
	/// <summary>
	/// Frames counted in the current averaging window; reset when the window ends.
	/// </summary>
	static int m_frames = 0;            //FPS Frame数
	/// <summary>
	/// Seconds left in the averaging window; starting at 0 makes the first call compute an average
	/// from one frame.
	/// </summary>
	static float m_timeleft = 0;        //FPS Update Intervalの残り時間
	/// <summary>
	/// Call once per frame. Roughly each second it logs the latest average, and the average is
	/// recomputed every m_updateInterval seconds from the frames since the last one.
	/// </summary>
	public static void ShowFps() {
    fps_time += Time.deltaTime;

    //一秒ごとにフレーム値を更新
    if (fps_time >= 1.0f)
    {
       Utils.Log("FPS: " + m_fps.ToString("f2"));
      fps_time = 0;
    }
	//Frame Rateの取得
	m_timeleft -= Time.deltaTime;
	// Time.deltaTime is already scaled by timeScale, so this ratio equals 1 / unscaled frame time.
	// At 60 fps with timeScale 0.5: 0.5 / (0.0167 × 0.5) ≈ 60.
	m_accum += Time.timeScale / Time.deltaTime;
	++m_frames;
	// Until the window runs out, frames only accumulate.
	if (0 < m_timeleft) {
		return;
	}
	m_fps = m_accum / m_frames;
	m_timeleft = m_updateInterval;
	m_accum = 0.0f;
	m_frames = 0;
	}
#endregion

	/// <summary>
	/// Axis-aligned rectangle stored as edges with y up (top above bottom), plus cached corner
	/// arrays; its edges are rounded to two decimals through Ceil3rd.
	/// </summary>
	[Serializable]
	public class Corner {
		public float left;
		public float right;
		public float top;
		public float bottom;

		/// <summary>
		/// Corner order: top-left, top-right, bottom-left, bottom-right; Nearest depends on this
		/// order to form the four edges.
		/// </summary>
		public Vector2[] vertexs = new Vector2[4];
		public Vector2[] surround_vertexs = new Vector2[4];
		/// <summary>
		/// Both flags start true and only Clear sets them, to true, so GetVertex and
		/// GetSurroundVertex rebuild their arrays on every call.
		/// </summary>
		private bool reset_vertexs = true;
		private bool reset_surround_vertexs = true;

		public Corner() {
			// Zero-size rectangle at the origin.
			Set(Vector2.zero, new Vector2(0.5f, 0.5f), Vector2.zero);
		}
		
		public Corner(Vector2 center, Vector2 size) {
			Set(center, new Vector2(0.5f, 0.5f), size);
		}
		
		public Corner(Vector2 center, Vector2 pivot, Vector2 size) {
			Set(center, pivot, size);
		}

		public void Clear() {
			reset_vertexs = true;
			reset_surround_vertexs = true;
			Set(0f, 0f, 0f, 0f);
		}

		public void Set(Vector2 center, Vector2 size) {
			Set(center, new Vector2(0.5f, 0.5f), size);
		}

		public void Set(Vector2 center, Vector2 pivot, Vector2 size) {
			// The pivot gives the share of size on the left and bottom side. Center (10,5), size
			// (4,2), pivot (0.5,0.5) gives left 8, right 12, top 6, bottom 4; pivot (0,0) gives
			// 10, 14, 7, 5.
			Set(Utils.Ceil3rd(center.x - size.x * pivot.x), 
			    Utils.Ceil3rd(center.x + size.x * (1f - pivot.x)), 
			    Utils.Ceil3rd(center.y + size.y * (1f - pivot.y)), 
			    Utils.Ceil3rd(center.y - size.y * pivot.y));
		}

		public void Set(float left, float right, float top, float bottom) {
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public bool FitIn(Corner other) {
			// True when other lies fully inside this rectangle; shared edges count as inside.
			return ((top >= other.top) && (bottom <= other.bottom) && (left <= other.left) && (right >= other.right));
		}

		public bool Overlap(Corner other) {
			// Strict test: rectangles that only touch along an edge do not overlap.
			return ((left < other.right) && (other.left < right) && (bottom < other.top) && (other.bottom < top));
		}
		
		public bool OverlapPoint(Vector2 point) {
			// Inclusive: points on the border count.
			return ((left <= point.x) && (point.x <= right) && (bottom <= point.y) && (point.y <= top));
		}
		
		public bool FitIn(Corner other, float yield) {
			// Shrinks other by yield times its width and height on each side and tests inclusive
			// overlap with that inset. With other spanning x 0..10 and yield 0.2, the inset is
			// 2..8, so right = 3 passes and right = 1 fails.
			Vector2 sub = new Vector2(other.right - other.left, other.top - other.bottom) * yield;
			return ((top >= other.bottom + sub.y) && (bottom <= other.top - sub.y) && (left <= other.right - sub.x) && (right >= other.left + sub.x));
		}
		public Vector2[] GetVertex(bool reset = false){
			// Passing reset forces a rebuild from the current edges.
			if(reset_vertexs || reset){
				SetVertex();
			}
			return vertexs;
		}
		private void SetVertex() {
			vertexs[0] = new Vector2(left, top);
			vertexs[1] = new Vector2(right, top);
			vertexs[2] = new Vector2(left, bottom);
			vertexs[3] = new Vector2(right, bottom);
		}
		public Vector2[] GetSurroundVertex(bool reset = false){
			if(reset_surround_vertexs || reset){
				SetSurroundVertex();
			}
			return surround_vertexs;
		}
		public void SetSurroundVertex() {
			// Pads the rectangle by 0.05 horizontally and 0.01 vertically, in the same corner
			// order as vertexs.
			surround_vertexs[0] = new Vector2(left - 0.05f, top + 0.01f);
			surround_vertexs[1] = new Vector2(right + 0.05f, top + 0.01f);
			surround_vertexs[2] = new Vector2(left - 0.05f, bottom - 0.01f);
			surround_vertexs[3] = new Vector2(right + 0.05f, bottom - 0.01f);
		}
		public Vector2 Nearest(Vector2 point){
			// Finds the closest point on each of the four edges and returns the nearest, rounded
			// to two decimals. For a box x 0..4, y 0..2 and point (5,1), the right edge gives
			// (4,1).
			SetVertex();
			List<ShortestCoord> list;
			list = new List<ShortestCoord>();
			list.Add(new ShortestCoord(vertexs[0], vertexs[1], point));
			list.Add(new ShortestCoord(vertexs[1], vertexs[3], point));
			list.Add(new ShortestCoord(vertexs[2], vertexs[3], point));
			list.Add(new ShortestCoord(vertexs[2], vertexs[0], point));
			// Distances are compared as ints scaled by 1000, so edges closer than 0.001 to each
			// other tie and the sort order decides between them.
			list.Sort((ShortestCoord a, ShortestCoord b) => {
				return a.dis - b.dis;
			});
			return new Vector2(Ceil3rd(list[0].pos.x), Ceil3rd(list[0].pos.y));
		}
		private class ShortestCoord {
			public Vector2 pos;
			public int dis;

			public ShortestCoord(Vector2 A, Vector2 B, Vector2 P){
				pos = Utils.Nearest(A, B, P);
				// Scaling by 1000 and truncating to int lets the comparer above subtract distances
				// directly.
				dis = (int)(Vector2.Distance(pos, P) * 1000f);
			}
		}
	}


	/// <summary>
	/// Wraps a list of Unity object references in a serializable class.
	/// </summary>
	[Serializable]
	public class ObjectList {
		public List<UnityEngine.Object> objs = new List<UnityEngine.Object>();
	}
}
