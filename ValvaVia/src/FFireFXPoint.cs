/*
 * Shows or hides its GameObject, and with it the object's children, to mark one point as burning.
 */
using UnityEngine;

public class FFireFXPoint : MonoBehaviour
{
    public void SetOnFire(bool onFire)
    {
        gameObject.SetActive(onFire);
    }
}
