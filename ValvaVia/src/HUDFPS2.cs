/*
 * Works like HUDFPS but writes to a TextMesh and shows two values: the average over the last
 * updateInterval and a running average since the last ResetTotal. Only the interval average sets
 * the color. There is no OnEnable reset, so the running totals last until ResetTotal is called.
 */
using UnityEngine;

public class HUDFPS2 : MonoBehaviour
{
	private void Start()
	{
		this.mTextMesh = base.GetComponent<TextMesh>();
		if (this.mTextMesh == null)
		{
			Debug.Log("UtilityFramesPerSecond needs a TextMesh component!");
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
			// The running average uses totals that this method never clears, unlike accum and
			// frames, which are reset after each display.
			float num3 = this.accum2 / (float)this.frames2;
			string text = string.Format("{0:F2} FPS {1:F2} FPS", num2, num3);
			this.mTextMesh.text = text;
			if ((double)num2 < 10.0)
			{
				this.mTextMesh.color = Color.red;
			}
			else if ((double)num2 < 30.0)
			{
				this.mTextMesh.color = Color.yellow;
			}
			else
			{
				this.mTextMesh.color = Color.green;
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

	private TextMesh mTextMesh;

	private float accum2;

	private int frames2;
}
