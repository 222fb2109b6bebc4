/*
 * Throws a test exception from Update on a fixed frame cycle, after turning Firebase logging up to
 * debug level.
 */
using System.Collections;
using Firebase;
using Firebase.Crashlytics;
using UnityEngine;

public class CrashlyticsTester : MonoBehaviour
{
     private int updatesBeforeException;
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1);
        updatesBeforeException = 0;
        FirebaseApp.LogLevel = Firebase.LogLevel.Debug;
    }

    private void Update()
    {
        // A thrown exception ends this Update call, and the next frame carries on counting down.
        throwExceptionEvery60Updates();
    }

    private void throwExceptionEvery60Updates()
    {
        if (updatesBeforeException > 0)
        {
            updatesBeforeException--;
            return;
        }

        // The exception is thrown on one frame, then 60 frames pass before the next one.
        updatesBeforeException = 60;
        throw new System.Exception("test exception please ignore");
    }
}
