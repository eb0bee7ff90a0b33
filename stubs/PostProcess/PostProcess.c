/*
 * Stand-in for the PostProcess library (sequence denoise and offline correction) the image view
 * calls through iDetector.PostProcess. The real library works only after a licensed user code has
 * been given to SetUserCode. This stand-in has no licence: it refuses every user code and every
 * processing call answers "not licensed" without touching the image.
 */
#include <stddef.h>

#define PP_OK 0
#define PP_ERR_NOT_LICENSED 4007
#define PP_ERR_INVALID_USER_CODE 4008

int SetUserCode(const char *pszUserCode)
{
    (void)pszUserCode;
    return PP_ERR_INVALID_USER_CODE;
}

int InitializeDynamicProcessingByPreviousFrames(unsigned int nPixels, float fNoiseCoeff, unsigned short nMaxFrames)
{
    (void)nPixels; (void)fNoiseCoeff; (void)nMaxFrames;
    return PP_ERR_NOT_LICENSED;
}

int DoDynamicProcessingByPreviousFrames(void *pSrc, void *pDst)
{
    (void)pSrc; (void)pDst;
    return PP_ERR_NOT_LICENSED;
}

int UninitializeDynamicProcessingByPreviousFrames(void)
{
    return PP_OK;
}

int InitializeOfflineCorrection(void *pInfo, void **ppInstance)
{
    (void)pInfo;
    if (ppInstance != NULL)
    {
        *ppInstance = NULL;
    }
    return PP_ERR_NOT_LICENSED;
}

int ApplyOfflineCorrection(void *pInstance, void *pImage, void *pParams, int nParamCount, int nReserved)
{
    (void)pInstance; (void)pImage; (void)pParams; (void)nParamCount; (void)nReserved;
    return PP_ERR_NOT_LICENSED;
}

int UninitializeOfflineCorrection(void *pInstance)
{
    (void)pInstance;
    return PP_OK;
}
