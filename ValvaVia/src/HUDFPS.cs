/*
 * Shows a frame-rate readout in a UI Text. Each frame adds timeScale / deltaTime, and every
 * updateInterval seconds the average is shown and colored. Memory use is appended when it is
 * reported. Example: ten frames at 0.02 s with timeScale 1 each add 50, so the average is 50 and
 * shows green; below 30 shows yellow and below 10 red.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
	/// <summary>
	/// Disables the component when no Text is attached, so Update never runs without one.
	/// </summary>
	private void Start()
	{
		this.mText = base.GetComponent<Text>();
		if (this.mText == null)
		{
			Debug.Log("UtilityFramesPerSecond needs a Text component!");
			base.enabled = false;
			return;
		}
		this.timeleft = this.updateInterval;
	}

	public void ResetTotal()
	{
		this.accum2 = 0f;
		this.frames2 = 0;
	}

	public void DebugLog()
	{
	}

	private void OnEnable()
	{
		this.ResetTotal();
	}

	private void OnDisable()
	{
		if (this.mText != null)
		{
			this.mText.text = "";
		}
	}

	private void Update()
	{
		this.timeleft -= Time.deltaTime;
		float num = Time.timeScale / Time.deltaTime;
		this.accum += num;
		this.accum2 += num;
		this.frames++;
		this.frames2++;
		if ((double)this.timeleft <= 0.0)
		{
			float num2 = this.accum / (float)this.frames;
			float num3 = (float)FMemDebug.GetMemUsage() / 1048576f;
			string text;
			// The memory reading is divided by 1048576 and shown as MB; a zero or negative reading
			// is left out of the text.
			if (num3 > 0f)
			{
				text = string.Format("{0:F2} ({1:F1}MB)", num2, num3);
			}
			else
			{
				text = string.Format("{0:F2}", num2);
			}
			this.mText.text = text;
			if ((double)num2 < 10.0)
			{
				this.mText.color = Color.red;
			}
			else if ((double)num2 < 30.0)
			{
				this.mText.color = Color.yellow;
			}
			else
			{
				this.mText.color = Color.green;
			}
			this.timeleft = this.updateInterval;
			this.accum = 0f;
			this.frames = 0;
		}
	}

	public float updateInterval = 0.5f;

	private float accum;

	private int frames;

	private float timeleft;

	private Text mText;

	private float accum2;

	private int frames2;
}
