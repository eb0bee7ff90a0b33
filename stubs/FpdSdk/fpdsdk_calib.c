/*
 * fpdsdk_calib.c - the calibration commands of the detector SDK stand-in (fpdsdk.c includes
 * this file, so it shares its tables, detectors and helpers). Plain stand-in for the device's
 * calibration: see fpdsdk.c.
 */

/* Answers a calibration command. Called by Invoke with g_lock held; 1 when nCommandID is a
   calibration command, with *pnRet the answer Invoke returns; 0 for any other command. */
static int CalibInvoke(Detector* det, int nCommandID, const TelmeNiaCmdParam* pars, int nParCount, int* pnRet)
{
    (void)det;
    (void)nCommandID;
    (void)pars;
    (void)nParCount;
    (void)pnRet;
    return 0;
}
