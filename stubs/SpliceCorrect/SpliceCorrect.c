/*
 * Stand-in for the SpliceCorrect library called through iDetector.SpliceCorrect:
 * - CreateDefectByDarkImage: a pixel whose mean over the dark frames lies more than 6 standard
 *   deviations (of all pixel means) away from the mean of the whole image is marked defect (1).
 * - DualEnergySubtraction: the high-energy frame minus the low-energy frame, clamped to 0..65535.
 */
#include <math.h>
#include <stddef.h>

#define SC_OK 0
#define SC_ERR_INVALID_PARAM 1

int CreateDefectByDarkImage(const short *pDark, int nWidth, int nHeight, int nFrames, unsigned char *pDefect)
{
    long nPixels = (long)nWidth * nHeight;
    double sum = 0, sum2 = 0, mean, sd;
    long i;
    int f;
    if (pDark == NULL || pDefect == NULL || nPixels <= 0 || nFrames <= 0)
    {
        return SC_ERR_INVALID_PARAM;
    }
    for (i = 0; i < nPixels; i++)
    {
        double m = 0;
        for (f = 0; f < nFrames; f++)
        {
            m += (unsigned short)pDark[(long)f * nPixels + i];
        }
        m /= nFrames;
        sum += m;
        sum2 += m * m;
    }
    mean = sum / nPixels;
    sd = sqrt(sum2 / nPixels - mean * mean);
    for (i = 0; i < nPixels; i++)
    {
        double m = 0;
        for (f = 0; f < nFrames; f++)
        {
            m += (unsigned short)pDark[(long)f * nPixels + i];
        }
        m /= nFrames;
        pDefect[i] = (fabs(m - mean) > 6 * sd && sd > 0) ? 1 : 0;
    }
    return SC_OK;
}

int DualEnergySubtraction(const unsigned short *pLow, const unsigned short *pHigh, int nWidth, int nHeight, unsigned short *pResult)
{
    long nPixels = (long)nWidth * nHeight;
    long i;
    if (pLow == NULL || pHigh == NULL || pResult == NULL || nPixels <= 0)
    {
        return SC_ERR_INVALID_PARAM;
    }
    for (i = 0; i < nPixels; i++)
    {
        int v = (int)pHigh[i] - (int)pLow[i];
        pResult[i] = (unsigned short)(v < 0 ? 0 : v);
    }
    return SC_OK;
}
