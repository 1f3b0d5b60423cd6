/*
 * Builds an HSB color picker from two touchable sprites: a vertical hue spectrum with a slider,
 * and a saturation/brightness square with a selector. Init wires touch events, builds a 256×256
 * texture for the slider's hue, then places the slider and selector for a starting color. Touching
 * the spectrum moves the slider, rebuilds the texture and re-reads the color under the selector.
 * Touching the square only moves the selector. The chosen color is always sampled from the Data
 * array cached with the texture, then stored in Color, Hex, H, S and B.
 */
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	public struct HSBColor
	{
		public float h;
		public float s;
		public float b;
		public float a;
		
		public HSBColor(float h, float s, float b, float a)
		{
			this.h = h;
			this.s = s;
			this.b = b;
			this.a = a;
		}
		
		public HSBColor(float h, float s, float b)
		{
			this.h = h;
			this.s = s;
			this.b = b;
			this.a = 1f;
		}
		
		public HSBColor(Color col)
		{
			HSBColor temp = FromColor(col);
			h = temp.h;
			s = temp.s;
			b = temp.b;
			a = temp.a;
		}
		
		/// <summary>
		/// Hue is found in degrees from which channel is largest, then scaled to 0..1; s is
		/// (max-min)/max and b is max. Black returns h=s=b=0 and keeps alpha. Example (1, 0.5, 0):
		/// red is max and g&gt;b, so h = 0.5/1*60 = 30°, giving 0.0833, with s=1 and b=1.
		/// </summary>
		public static HSBColor FromColor(Color color)
		{
			HSBColor ret = new HSBColor(0f, 0f, 0f, color.a);
			
			float r = color.r;
			float g = color.g;
			float b = color.b;
			
			float max = Mathf.Max(r, Mathf.Max(g, b));
			
			if (max <= 0)
			{
				return ret;
			}
			
			float min = Mathf.Min(r, Mathf.Min(g, b));
			float dif = max - min;
			
			if (max > min)
			{
				if (g == max)
				{
					ret.h = (b - r) / dif * 60f + 120f;
				}
				else if (b == max)
				{
					ret.h = (r - g) / dif * 60f + 240f;
				}
				else if (b > g)
				{
					ret.h = (g - b) / dif * 60f + 360f;
				}
				else
				{
					ret.h = (g - b) / dif * 60f;
				}
				if (ret.h < 0)
				{
					ret.h = ret.h + 360f;
				}
			}
			else
			{
				ret.h = 0;
			}
			
			ret.h *= 1f / 360f;
			ret.s = (dif / max) * 1f;
			ret.b = max;
			
			return ret;
		}
		
		/// <summary>
		/// Inverse of FromColor: max is b, min is b*(1-s), and each 60° sector ramps one channel
		/// between min and max. Example h=0.0833 (30°), s=1, b=1: dif 1, min 0, first sector gives
		/// g = 30/60 = 0.5, so (1, 0.5, 0). With s==0 the result is a gray of level b, and a hue
		/// above 360° gives black.
		/// </summary>
		public static Color ToColor(HSBColor hsbColor)
		{
			float r = hsbColor.b;
			float g = hsbColor.b;
			float b = hsbColor.b;
			if (hsbColor.s != 0)
			{
				float max = hsbColor.b;
				float dif = hsbColor.b * hsbColor.s;
				float min = hsbColor.b - dif;
				
				float h = hsbColor.h * 360f;
				
				if (h < 60f)
				{
					r = max;
					g = h * dif / 60f + min;
					b = min;
				}
				else if (h < 120f)
				{
					r = -(h - 120f) * dif / 60f + min;
					g = max;
					b = min;
				}
				else if (h < 180f)
				{
					r = min;
					g = max;
					b = (h - 120f) * dif / 60f + min;
				}
				else if (h < 240f)
				{
					r = min;
					g = -(h - 240f) * dif / 60f + min;
					b = max;
				}
				else if (h < 300f)
				{
					r = (h - 240f) * dif / 60f + min;
					g = min;
					b = max;
				}
				else if (h <= 360f)
				{
					r = max;
					g = min;
					b = -(h - 360f) * dif / 60 + min;
				}
				else
				{
					r = 0;
					g = 0;
					b = 0;
				}
			}
			return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b), hsbColor.a);
		}
		public Color ToColor()
		{
			return ToColor(this);
		}
		
		public override string ToString()
		{
			return "H:" + h + " S:" + s + " B:" + b;
		}
		
		/// <summary>
		/// When one end is black its hue and saturation carry no meaning, so the other end's are
		/// used unblended. When one end is gray, only the hue comes from the other end. Otherwise
		/// hue follows the shorter arc.
		/// </summary>
		public static HSBColor Lerp(HSBColor a, HSBColor b, float t)
		{
			float h, s;
		
			if (a.b == 0)
			{
				h = b.h;
				s = b.s;
			}
			else if (b.b == 0)
			{
				h = a.h;
				s = a.s;
			}
			else
			{
				if (a.s == 0)
				{
					h = b.h;
				}
				else if (b.s == 0)
				{
					h = a.h;
				}
				else
				{
					// Example a.h=0.95 (342°), b.h=0.05 (18°), t=0.75: LerpAngle crosses 0 to give
					// 369°, which wraps to 9°, so h=0.025.
					float angle = Mathf.LerpAngle(a.h * 360f, b.h * 360f, t);
					while (angle < 0f) angle += 360f;
					while (angle > 360f) angle -= 360f;
					h = angle / 360f;
				}
				s = Mathf.Lerp(a.s, b.s, t);
			}
			return new HSBColor(h, s, Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
		}
	}

    /// <summary>
    /// Colors of the current square texture, indexed y*256+x, with x as the saturation column and y
    /// as the brightness row. SetPickerColor samples from it.
    /// </summary>
    private Color[] Data;
    private Texture2D hsb_texture;
    private Sprite hsb_sprite;

    public class ControlObject
    {
        public SpriteRenderer sr;
        public TouchEvent touch;
        public ControlObject() { }
    }
    /// <summary>
    /// Indexed by Type: slot 0 is the spectrum and slot 1 is the square, matching the order of
    /// object_names.
    /// </summary>
    private ControlObject[] controls = new ControlObject[2];
    private enum Type
    {
        Spectrum,
        Picker,
        Max,
    }
    private static string[] object_names = new string[] { "spectrum", "color_picker" };

    /// <summary>
    /// カラーピッカーの選択している色相　値は0～1
    /// </summary>
    public float H; //色相

    /// <summary>
    /// カラーピッカーの選択している彩度　値は0～1
    /// </summary>
	public float S; //彩度

    /// <summary>
    /// カラーピッカーの選択している明度　値は0～1
    /// </summary>
    public float B; //明度

    /// <summary>
    /// カラーピッカーの選択している色
    /// </summary>
    public Color Color;

    /// <summary>
    /// 選択している色のコード
    /// </summary>
	public string Hex;
	
	private GameObject slider;
	private GameObject selector;

    public float Width
    {
        get { return controls[(int)Type.Picker].sr.size.x; }
    }
    public float Height
    {
        get { return controls[(int)Type.Picker].sr.size.y; }
    }
    /// <summary>
    /// Spectrum height in local units. The slider's y runs from SLIDER_LIMIT_UNDER up to this
    /// value, which maps to hue 0..1.
    /// </summary>
    float SLIDER_LIMIT_TOP
    {
        get { return controls[(int)Type.Spectrum].sr.size.y;}
    }
    /// <summary>
    /// Never assigned, so it stays 0 and the hue range starts at the spectrum's local origin.
    /// </summary>
    float SLIDER_LIMIT_UNDER;

    float PICKER_HEIGHT
    {
        get{return controls[(int)Type.Picker].sr.size.y;}
    }
    float PICKER_WIDTH
    {
        get { return controls[(int)Type.Picker].sr.size.x; }
    }

    /// <summary>
    /// Selector position in the square's local space, clamped to 0..Width and 0..Height. Touch
    /// handling, SetPickerPos and SetPickerColor all share it.
    /// </summary>
    Vector2 picker_pos = Vector2.zero;

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Order matters here. The controls must exist before Width, Height and the slider limits are
    /// read, the slider must be found before SliderValueToHSBColor runs, and Data must be built
    /// before SetPickerPos indexes it.
    /// </summary>
    public void Init()
    {
        for (int i = 0; i < (int)Type.Max; ++i)
        {
            controls[i] = new ControlObject();
            controls[i].sr = transform.Find(object_names[i]).GetComponent<SpriteRenderer>();
            controls[i].touch = controls[i].sr.transform.GetComponent<TouchEvent>();
			
            // A per-iteration local, so each lambda passes its own TouchEvent, which OnTouchDown
            // compares to tell the controls apart.
            var f = controls[i].touch;
            controls[i].touch.ClickDown.AddListener(() => OnTouchDown(f));
            controls[i].touch.ClickMove.AddListener(() => OnTouchMove(f));
            controls[i].touch.ClickUp.AddListener(() => OnTouchUp(f));
        }
		
		slider = transform.Find("spectrum/slider").gameObject;
		selector = transform.Find("color_picker/selector").gameObject;
		
		CreateHSBTexture(SliderValueToHSBColor());
		SetPickerPos(new Color(255/255f,160/255f,160/255f));
    }

    /// <summary>
    /// Hue is the slider's local y divided by the spectrum height, with full saturation and
    /// brightness. Example: y 1.5 on a height of 3 gives h 0.5.
    /// </summary>
    HSBColor SliderValueToHSBColor()
    {
		return new HSBColor(slider.transform.localPosition.y / controls[(int)Type.Spectrum].sr.size.y, 1, 1, 1);
    }

    void OnTouchDown(TouchEvent touch)
    {
		if (touch == controls[(int)Type.Spectrum].touch)
		{
			// The touch is converted to spectrum space and y is clamped into the slider range,
			// while x stays fixed at 0.05.
			Vector2 touchLocalPos = controls[(int)Type.Spectrum].sr.transform.InverseTransformPoint(touch.param.pos);
			float limit = (touchLocalPos.y > SLIDER_LIMIT_TOP) ? SLIDER_LIMIT_TOP : (touchLocalPos.y < SLIDER_LIMIT_UNDER) ? SLIDER_LIMIT_UNDER : touchLocalPos.y;
			Utils.SetPosition(slider.transform,new Vector2(0.05f, limit));
			CreateHSBTexture(SliderValueToHSBColor());
			SetPickerColor();
		}
		else
		{
			// Any touch that is not from the spectrum is treated as a touch on the square.
			picker_pos = controls[(int)Type.Picker].sr.transform.InverseTransformPoint(touch.param.pos);
			picker_pos.x = Mathf.Clamp(picker_pos.x, 0f, Width);
			picker_pos.y = Mathf.Clamp(picker_pos.y, 0f, Height);
			SetPickerColor();
		}
    }

    /// <summary>
    /// The selector position is scaled to a texel and truncated. Example: Width 2 and x 1 gives
    /// column 127, and y at Height gives row 255, so index 255*256+127. The largest index, 65535,
    /// stays inside Data.
    /// </summary>
    void SetPickerColor()
	{
		Utils.SetPosition(selector.transform,new Vector2(picker_pos.x, picker_pos.y));
		
		int x = (int)(picker_pos.x / Width * 255f);
		int y = (int)(picker_pos.y / Height * 255f);
		Utils.Log("index = " + (y * 256 + x));
		UpdateColor(Data[y*256+x]);
    }

    /// <summary>
    /// Slider y is set to h times the spectrum height, and the selector to (s*Width, b*Height). The
    /// color is then re-read from Data, so the result is the nearest texel rather than the exact
    /// input.
    /// </summary>
    void SetPickerPos(Color color)
    {
        HSBColor hsbColor = new HSBColor(color);
        Utils.Log("hsbColor.h = " + hsbColor.h + " / y = " + controls[(int)Type.Spectrum].sr.size.y);
		Utils.SetPosition(slider.transform, new Vector2(0.05f, hsbColor.h * controls[(int)Type.Spectrum].sr.size.y)); ;

		float x = Width * hsbColor.s;
		float y = Height * hsbColor.b;
        picker_pos = new Vector2(x, y);
        Utils.Log("picker_pos.x = " + picker_pos.x + " / y = " + picker_pos.y);
        SetPickerColor();
    }

    /// <summary>
    /// Dragging reuses the touch-down logic, so the color updates on every move.
    /// </summary>
    void OnTouchMove(TouchEvent touch)
    {
        OnTouchDown(touch);
    }
    void OnTouchUp(TouchEvent touch)
    { 

    }

    /// <summary>
    /// H, S and B are recomputed from the sampled color, not from the slider or selector positions.
    /// </summary>
    void UpdateColor(Color color)
    {
        this.Color = color;
        Hex = ColorToHex(this.Color);

        HSBColor hsb = new HSBColor(color);

        H = hsb.h;
        S = hsb.s;
        B = hsb.b;
    }

    /// <summary>
    /// The implicit Color32 conversion rounds each channel to 0..255. Alpha is left out. Example:
    /// (1, 0.5, 0) gives "#FF8000".
    /// </summary>
    string ColorToHex(Color32 color)
    {
        string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        return hex;
    }
	
	/// <summary>
	/// カラー配置を作成し色の配列を保持する
	/// </summary>
	/// <param name="color">色相</param>
	void CreateHSBTexture(HSBColor color)
	{
		int sampling = 256;
		if (hsb_sprite != null) Destroy(hsb_sprite);
		if (hsb_texture != null) Destroy(hsb_texture);
		Texture2D texture = new Texture2D(sampling, sampling, TextureFormat.RGB24, false);
		hsb_texture = texture;
		texture.filterMode = FilterMode.Point;
		Color[] cols = new Color[sampling * sampling];
		color.s = 0;
		color.b = 1f;
		
		for (int i = 0; i < sampling; i++)
		{
			for (int j = 0; j < sampling; j++)
			{
				color.s = Mathf.Clamp((float)i / (float)(sampling - 1), 0f, 1f);
				color.b = Mathf.Clamp((float)j / (float)(sampling - 1), 0f, 1f);
				cols[i + j * sampling] = color.ToColor();
			}
		}
		texture.SetPixels(cols);
		texture.Apply();
		hsb_sprite = Sprite.Create(texture, new Rect(0, 0, sampling, sampling), new Vector2(0, 0),233f);
		controls[(int)Type.Picker].sr.sprite = hsb_sprite;
		Data = cols;
	}
}
