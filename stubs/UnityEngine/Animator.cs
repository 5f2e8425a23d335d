// Stand-in for the Unity engine: Animator, a holder of parameters and of the state last asked for
// (there is no controller, so nothing animates and states do not move on).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// Replaced, never changed in place, so a copied animator does not share later changes.
		Dictionary<string, object> mParameters = new Dictionary<string, object>();
		AnimatorStateInfo mState;

		public float speed { get; set; } = 1f;

		// The engine hashes names with CRC32.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; ++k)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return (int)(crc ^ 0xFFFFFFFF);
		}

		public void SetBool(string name, bool value) { SetParameter(name, value); }
		public void SetFloat(string name, float value) { SetParameter(name, value); }
		public void SetInteger(string name, int value) { SetParameter(name, value); }

		void SetParameter(string name, object value)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>(mParameters);
			parameters[name] = value;
			mParameters = parameters;
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			mState = new AnimatorStateInfo(stateNameHash, normalizedTime);
		}

		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration)
		{
			mState = new AnimatorStateInfo(stateHashName, 0f);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return mState;
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}
	}
}
