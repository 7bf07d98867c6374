// Stand-in for iTween: each tween is an iTween component on the tweened object that moves, scales
// or shakes it over "time" seconds (Time.deltaTime, or unscaled with "ignoretimescale"), then sends
// "oncomplete" and removes itself; it ends with its object. Hash keys are case-insensitive. The
// motion is linear whatever the "easetype".
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		linear,
		spring,
		easeOutBounce,
		easeOutBack,
		easeOutElastic,
	}

	enum Kind
	{
		Move,
		Scale,
		Shake,
	}

	// Serialized so that a clone of a tweened object carries the same tween.
	[SerializeField] Kind kind;
	[SerializeField] bool isLocal;
	[SerializeField] Vector3 from;
	// The end value; for a shake, the amount.
	[SerializeField] Vector3 to;
	[SerializeField] float time;
	[SerializeField] float elapsed;
	[SerializeField] string loopType;
	[SerializeField] bool ignoreTimeScale;
	[SerializeField] string onComplete;
	[SerializeField] GameObject onCompleteTarget;
	[SerializeField] object onCompleteParams;
	// Set by Stop at once; the engine removes the component at the end of the frame.
	bool stopped;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(System.StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, false); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, true); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, false); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, true); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.Shake, false); }

	// Removes the object's tweens without completing them.
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Remove();
		}
	}

	public static int Count(GameObject target)
	{
		int count = 0;
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (!tween.stopped)
			{
				count++;
			}
		}
		return count;
	}

	static void Launch(GameObject target, Hashtable args, Kind kind, bool isFrom)
	{
		// As in iTween, a new tween replaces a running one of the same kind.
		foreach (iTween old in target.GetComponents<iTween>())
		{
			if (old.kind == kind)
			{
				old.Remove();
			}
		}

		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
		tween.time = args.Contains("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween.loopType = args.Contains("looptype") ? args["looptype"].ToString().ToLowerInvariant() : "none";
		tween.ignoreTimeScale = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
		tween.onComplete = (string)args["oncomplete"];
		tween.onCompleteTarget = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
		tween.onCompleteParams = args["oncompleteparams"];

		Vector3 current = kind == Kind.Scale ? target.transform.localScale : tween.position;
		Vector3 value = kind == Kind.Shake ? Vector3.zero : current;
		if (args.Contains("position"))
		{
			value = (Vector3)args["position"];
		}
		if (args.Contains("scale"))
		{
			value = (Vector3)args["scale"];
		}
		if (args.Contains("x"))
		{
			value.x = System.Convert.ToSingle(args["x"]);
		}
		if (args.Contains("y"))
		{
			value.y = System.Convert.ToSingle(args["y"]);
		}
		if (args.Contains("z"))
		{
			value.z = System.Convert.ToSingle(args["z"]);
		}

		tween.from = isFrom ? value : current;
		tween.to = isFrom ? current : value;
		if (isFrom)
		{
			tween.Apply(0f);
		}
	}

	Vector3 position
	{
		get { return isLocal ? transform.localPosition : transform.position; }
		set
		{
			if (isLocal)
			{
				transform.localPosition = value;
			}
			else
			{
				transform.position = value;
			}
		}
	}

	void Update()
	{
		if (stopped)
		{
			return;
		}
		elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float t = time > 0f ? elapsed / time : 1f;
		if (loopType == "loop")
		{
			Apply(t - Mathf.Floor(t));
			return;
		}
		if (loopType == "pingpong")
		{
			float cycle = t - 2f * Mathf.Floor(t / 2f);
			Apply(cycle > 1f ? 2f - cycle : cycle);
			return;
		}
		if (t < 1f)
		{
			Apply(t);
			return;
		}

		Apply(1f);
		Remove();
		if (!string.IsNullOrEmpty(onComplete) && onCompleteTarget != null)
		{
			if (onCompleteParams == null)
			{
				onCompleteTarget.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				onCompleteTarget.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void Apply(float t)
	{
		switch (kind)
		{
			case Kind.Move:
				position = Vector3.Lerp(from, to, t);
				break;
			case Kind.Scale:
				transform.localScale = Vector3.Lerp(from, to, t);
				break;
			case Kind.Shake:
				// The shake dies down over the time and ends where it began.
				float left = 1f - t;
				position = from + new Vector3(
					Random.Range(-to.x, to.x) * left,
					Random.Range(-to.y, to.y) * left,
					Random.Range(-to.z, to.z) * left);
				break;
		}
	}

	void Remove()
	{
		stopped = true;
		Destroy(this);
	}
}
