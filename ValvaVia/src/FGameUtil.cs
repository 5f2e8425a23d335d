/*
 * Static game helpers. Coroutines run through the FPluginRelay instance, so code that is not a
 * MonoBehaviour can delay actions, defer them to the end of a frame or the next frame, or wait on
 * async operations. The class also finds ground height with a downward raycast, uploads a file to
 * S3 signed with AWS Signature Version 4, and formats time spans as localized strings. Each delay
 * helper wraps a small coroutine that yields once and then runs the action, and UploadToS3 gets
 * its completion callback from PerformActionAfterAsyncOpCompletes. The nested WaitForSecondsGame
 * counts down in game time: it stops while the world is paused and scales by game speed.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Globalization;
using UnityEngine.Networking;
using System.Security.Cryptography;

public class FGameUtil
{
    /// <summary>
    /// Seconds per unit: 60 per minute, 3600 per hour, 86400 per day. The time formatters peel
    /// units off using these values.
    /// </summary>
    public const int cSecondsPerMinute = 60;
    public const int cSecondsPerHour = cSecondsPerMinute * 60;
    public const int cSecondsPerDay = cSecondsPerHour * 24;
    
    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        // The coroutine belongs to the relay's MonoBehaviour, not the caller, so it keeps running
        // after the calling object goes away.
        return FPluginRelay.Instance.StartCoroutine(routine);
    }

    public static void StopCoroutine(Coroutine routine)
    {
        FPluginRelay.Instance.StopCoroutine(routine);
    }

    public static void DelayExecute(float delaySeconds, Action function)
    {
        // Delays below FMath.Epsilon, negative ones included, run the action synchronously before
        // this method returns.
        if (delaySeconds < FMath.Epsilon)
        {
            function();
            return;
        }

        StartCoroutine(DoDelayExecute(delaySeconds, function));
    }

    public static IEnumerator DoDelayExecute(float delaySeconds, Action function)
    {
        yield return new WaitForSeconds(delaySeconds);
        function();
    }

    public static void ExecuteAtEndOfFrame(Action function)
    {
        StartCoroutine(DoExecuteAtEndOfFrame(function));
    }

    public static IEnumerator DoExecuteAtEndOfFrame(Action function)
    {
        // Resumes after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        function();
    }

    public static void ExecuteNextFrame(Action function)
    {
        StartCoroutine(DoExecuteNextFrame(function));
    }

    public static IEnumerator DoExecuteNextFrame(Action function)
    {
        // Yielding null resumes on the next frame.
        yield return null;
        function();
    }

    public static float GetLayerHeight(Vector3 p, int layerMask, float defaultHeight = 0.0f)
    {
        RaycastHit hit;
        // The ray starts 1000 units above p, so ground a little above p is still found. The y of
        // the reported hit is returned, and defaultHeight when nothing is hit.
        if (FUtil.RaycastWithoutTriggers(p + 1000.0f * Vector3.up, Vector3.down, out hit, float.PositiveInfinity, layerMask))
        {
            return hit.point.y;
        }
        return defaultHeight;
    }

    public static void ExecuteOnMainThread(Action action)
    {
        FUnityServices.Dispatcher.Invoke(action);
    }

    public static void UploadToS3(string appKey, string secretAccessKey, string bucketName, string awsRegion, string filename, byte[] fileContents, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onFailure)
    {
        DateTime timeNow = DateTime.UtcNow;

        // The "s" pattern gives yyyy-MM-ddTHH:mm:ss. With Z appended and dashes and colons
        // removed, this becomes the compact yyyyMMddTHHmmssZ form that x-amz-date requires.
        string dateNowString = timeNow.ToString("s", CultureInfo.InvariantCulture) + "Z";
        dateNowString = dateNowString.Replace("-", "");
        dateNowString = dateNowString.Replace(":", "");

        string objectPath = "/" + filename;
        string contentHash = FCoreUtil.HexString(FCoreUtil.SHA256Hash(fileContents), -1);

        // Canonical request: method, path, empty query, the lowercase header lines in sorted
        // order, a blank line that ends the header block, the signed-header list and the payload
        // hash. The headers here must match SignedHeaders in the Authorization header and the
        // headers actually sent.
        string canonicalString = "PUT\n" +
            objectPath + "\n" +
            "\n" + // no query string
            "host:" + bucketName + ".s3.amazonaws.com\n" +
            "x-amz-content-sha256:" + contentHash + "\n" +
            "x-amz-date:" + dateNowString + "\n" +
            "\n" +
            "host;x-amz-content-sha256;x-amz-date\n" +
            contentHash;
            
        string shortDateNowString = timeNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // The credential scope is date/region/service/aws4_request. The same scope appears in the
        // string to sign and in the Credential field.
        string credentialScope = shortDateNowString + "/" + awsRegion + "/s3/aws4_request";

        string stringToSign = "AWS4-HMAC-SHA256\n" + // must be Unix newlines
            dateNowString + "\n" +
            credentialScope + "\n" +
            FCoreUtil.HexString(FCoreUtil.SHA256Hash(canonicalString), -1);

        // The signing key is derived by a chain of HMAC-SHA256 calls, in this order: "AWS4" plus
        // the secret keys the short date, that result keys the region, then "s3", then
        // "aws4_request". The final HMAC over stringToSign is hex-encoded.
        string signature = FCoreUtil.HexString(FCoreUtil.HMAC256(FCoreUtil.HMAC256(FCoreUtil.HMAC256(FCoreUtil.HMAC256(FCoreUtil.HMAC256("AWS4" + secretAccessKey, shortDateNowString), awsRegion), "s3"), "aws4_request"), stringToSign), -1);

        // With a virtual-hosted URL, the Host header sent matches the host line in the canonical
        // request.
        UnityWebRequest request = UnityWebRequest.Put("https://" + bucketName + ".s3.amazonaws.com/" + filename, fileContents);

        request.SetRequestHeader("x-amz-date", dateNowString);
        request.SetRequestHeader("x-amz-content-sha256", contentHash);
        request.SetRequestHeader("Authorization", "AWS4-HMAC-SHA256 " + "Credential=" + appKey + "/" + credentialScope + "," + "SignedHeaders=host;x-amz-content-sha256;x-amz-date, " + "Signature=" + signature);

        PerformActionAfterAsyncOpCompletes(request.SendWebRequest(), () =>
        {
            // Only status 200 counts as success; every other response code is passed to onFailure
            // along with the request.
            if (request.responseCode == 200)
            {
                if (onSuccess != null)
                {
                    onSuccess(request);
                }
            }
            else
            {
                if (onFailure != null)
                {
                    onFailure(request);
                }
            }
        });
    }

    public static void PerformActionAfterAsyncOpCompletes(AsyncOperation op, Action onComplete)
    {
        StartCoroutine(WaitForAsyncOpCoroutine(op, onComplete));
    }

    public static IEnumerator WaitForAsyncOpCoroutine(AsyncOperation op, Action onComplete)
    {
        // Yielding an AsyncOperation suspends the coroutine until the operation completes.
        yield return op;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Removes whole days, hours and minutes with floor division, then rounds the rest to seconds.
    /// Units with a zero count are omitted, so 0 gives "". For example, 90061 yields 1 day, 1 hour,
    /// 1 minute and 1 second, each with its singular key.
    /// </summary>
    public static string LocalizedTimeIntervalToString(float timeInSeconds)
    {
        string result = "";

        int dayCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerDay);
        timeInSeconds -= dayCount * FGameUtil.cSecondsPerDay;

        if (dayCount > 1)
        {
            result += FLoc.Format("TimeInterval.Days", dayCount.ToString());
        }
        else if (dayCount == 1)
        {
            result += FLoc.Format("TimeInterval.Day", dayCount.ToString());
        }

        int hourCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerHour);
        timeInSeconds -= hourCount * FGameUtil.cSecondsPerHour;

        if (hourCount > 1)
        {
            result += FLoc.Format("TimeInterval.Hours", hourCount.ToString());
        }
        else if (hourCount > 0)
        {
            result += FLoc.Format("TimeInterval.Hour", hourCount.ToString());
        }

        int minuteCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerMinute);
        timeInSeconds -= minuteCount * FGameUtil.cSecondsPerMinute;

        if (minuteCount > 1)
        {
            result += FLoc.Format("TimeInterval.Minutes", minuteCount.ToString());
        }
        else if (minuteCount == 1)
        {
            result += FLoc.Format("TimeInterval.Minute", minuteCount.ToString());
        }

        int secondCount = FMath.RoundToInt(timeInSeconds);
        if (secondCount > 1)
        {
            result += FLoc.Format("TimeInterval.Seconds", secondCount.ToString());
        }
        else if (secondCount == 1)
        {
            result += FLoc.Format("TimeInterval.Second", secondCount.ToString());
        }

        result = result.TrimEnd(' ');

        return result;
    }

    /// <summary>
    /// Starts at the largest nonzero unit and then emits each smaller unit, zeros included, until
    /// numIntervals units are written. Each count is zero-padded to its length argument. For
    /// example, 3725 with numIntervals 2 gives hours 1 and minutes 2, and the 5 seconds are
    /// dropped.
    /// </summary>
    public static string LocalizedTimeIntervalToShortString(float timeInSeconds, int numIntervals, bool showSubSecondInterval = false,
        int dayLength = 1, int hourLength = 1, int minuteLength = 1, int secondLength = 1, int subSecondLength = 1)
    {
        string result = "";
 
        int actualNumIntervals = 0;

        bool lessThanOneSecond = timeInSeconds < 1.0f;

        int dayCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerDay);
        // Clamping keeps negative input from producing negative counts.
        dayCount = Math.Max(dayCount, 0);
        timeInSeconds -= dayCount * FGameUtil.cSecondsPerDay;

        // The day part is not limited by numIntervals, so it appears even when numIntervals is 0.
        if (dayCount >= 1)
        {
            result += FLoc.Format("TimeInterval.d", dayCount.ToString("D" + dayLength)) + " ";
            actualNumIntervals++;
        }

        if (actualNumIntervals < numIntervals)
        {
            int hourCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerHour);
            hourCount = Math.Max(hourCount, 0);
            timeInSeconds -= hourCount * FGameUtil.cSecondsPerHour;

            if (hourCount >= 1 || actualNumIntervals > 0)
            {
                result += FLoc.Format("TimeInterval.h", hourCount.ToString("D" + hourLength));
                actualNumIntervals++;
            }

            if (actualNumIntervals < numIntervals)
            {
                int minuteCount = FMath.FloorToInt(timeInSeconds / FGameUtil.cSecondsPerMinute);
                minuteCount = Math.Max(minuteCount, 0);
                timeInSeconds -= minuteCount * FGameUtil.cSecondsPerMinute;

                if (minuteCount >= 1 || actualNumIntervals > 0)
                {
                    if (actualNumIntervals > 0)
                    {
                        result += " ";
                    }
                    result += FLoc.Format("TimeInterval.m", minuteCount.ToString("D" + minuteLength));
                    actualNumIntervals++;
                }

                if (actualNumIntervals < numIntervals)
                {
                    // Leftover seconds are rounded up, so 59.2 shows as 60.
                    int secondCount = (int)Math.Ceiling(timeInSeconds);
                    secondCount = Math.Max(secondCount, 0);
                    if (secondCount >= 1 || actualNumIntervals > 0)
                    {
                        if (actualNumIntervals > 0)
                        {
                            result += " ";
                        }
                        result += FLoc.Format("TimeInterval.s", secondCount.ToString("D" + secondLength));
                        actualNumIntervals++;
                    }
                    else if (lessThanOneSecond && showSubSecondInterval && timeInSeconds > float.Epsilon)
                    {
                        int subSecondCount = (int)Math.Ceiling(timeInSeconds * 10.0f);
                        result = "." + FLoc.Format("TimeInterval.s", subSecondCount.ToString("D" + subSecondLength));
                    }
                    else if (lessThanOneSecond && timeInSeconds > float.Epsilon && minuteCount == 0)
                    {
                        result += FLoc.Format("TimeInterval.s", secondCount.ToString("D" + secondLength));
                        actualNumIntervals++;
                    }
                }
            }
        }

        result = result.TrimEnd(' ');

        return result;
    }

    /// <summary>
    /// Builds a clock-style string joined by the current culture's time separator, after rounding
    /// to whole seconds. Hours appear only when at least 1. Minutes always appear, and any unit
    /// after the first is padded to two digits. With ":" as separator, 5 gives "0:05", 65 gives
    /// "1:05" and 3725 gives "1:02:05".
    /// </summary>
    public static string NewGamePlusElapsedTimeToShortString(float timeInSeconds, int numIntervals = 3)
    {
        string timeSeparator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
        string result = "";

        int actualNumIntervals = 0;

        float secondsForDisplay = FMath.RoundToInt(timeInSeconds);

        int hourCount = FMath.FloorToInt(secondsForDisplay / FGameUtil.cSecondsPerHour);
        hourCount = Math.Max(hourCount, 0);
        secondsForDisplay -= hourCount * FGameUtil.cSecondsPerHour;

        if (hourCount >= 1 || actualNumIntervals > 0)
        {
            int digitCount = 1;

            result += hourCount.ToString("D" + digitCount);
            actualNumIntervals++;
        }

        if (actualNumIntervals < numIntervals)
        {
            int minuteCount = FMath.FloorToInt(secondsForDisplay / FGameUtil.cSecondsPerMinute);
            minuteCount = Math.Max(minuteCount, 0);
            secondsForDisplay -= minuteCount * FGameUtil.cSecondsPerMinute;

            int digitCount = 1;
            if (actualNumIntervals > 0)
            {
                result += timeSeparator;
                digitCount = 2;
            }
            result += minuteCount.ToString("D" + digitCount);
            actualNumIntervals++;

            if (actualNumIntervals < numIntervals)
            {
                int secondCount = (int)Math.Ceiling(secondsForDisplay);
                secondCount = Math.Max(secondCount, 0);
                if (secondCount >= 1 || actualNumIntervals > 0)
                {
                    int digitCount2 = 1;
                    if (actualNumIntervals > 0)
                    {
                        result += timeSeparator;
                        digitCount2 = 2;
                    }
                    result += secondCount.ToString("D" + digitCount2);
                }
            }
        }

        result = result.TrimEnd(' ');

        return result;
    }

    // classes

    public class WaitForSecondsGame : IEnumerator
    {
        protected float mTimeRemaining;
        protected float mInitialTime;

        /// <summary>
        /// Current is null, so a coroutine yielding this enumerator is resumed once per frame while
        /// MoveNext returns true.
        /// </summary>
        object IEnumerator.Current { get { return null; } }

        public WaitForSecondsGame(float time)
        {
            mInitialTime = time;
            mTimeRemaining = time;
        }

        public bool MoveNext()
        {
            // The wait ends at once when there is no world.
            if (FApp.World == null) return false;

            if (mTimeRemaining > 0.0f)
            {
                // While paused, no time is consumed but the wait continues.
                if (!FApp.World.Paused)
                {
                    // Time counts at game speed, so a 3-second wait with GameSpeed 2 ends after
                    // about 1.5 real seconds.
                    mTimeRemaining -= Time.deltaTime * FApp.World.GameSpeed;
                }

                return true;
            }

            return false;
        }

        public void Reset()
        {
            // Reset restores the full initial duration.
            mTimeRemaining = mInitialTime;
        }
    }
}
