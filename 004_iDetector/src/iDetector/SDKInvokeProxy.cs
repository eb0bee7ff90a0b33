/*
 * Wraps Detector.Invoke so callers can pass plain .NET values. The public Invoke packs each
 * argument into a TelmeNiaCmdParam by its runtime type and hands the array to the private
 * overload. That overload calls the detector and shows a message box for any result other than 0
 * or 1, then returns the code in every case. The box is shown through the shell window's
 * dispatcher when a window exists.
 */
using System;
using System.Linq;
using System.Windows;

namespace iDetector
{
    public class SDKInvokeProxy
    {
        /// <summary>
        /// Consecutive command ids from 1101 through 1109, where Asy_Get is 1109.
        /// </summary>
        public enum Enm_InvokeType
        {
            Asy_DownLoad = 1101,
            Asy_UpLoad,
            Asy_Select,
            Asy_UpdateHWPreOffset,
            Asy_UpdateHWFreqCoeff,
            Asy_ReverseVCOM,
            Asy_Reset,
            Asy_ReUpgrade,
            Asy_Get,
        }

        Detector mDetector;
        Shell shell;

        public SDKInvokeProxy(Detector _det, Shell _shell)
        {
            this.mDetector = _det;
            this.shell = _shell;
        }

        public int Invoke(int nCmdId, params Object[] ParamList)
        {
            TelmeNiaCmdParam[] CmdParam = new TelmeNiaCmdParam[ParamList.Count()];

            for(int i=0; i<ParamList.Count(); i++)
            {
                CmdParam[i].pt = TELMENIA_PARAM_TYPE.Unknown;
                CmdParam[i].var = new TelmeNiaVariant();
                if (ParamList[i] is String)
                {
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.String;
                    CmdParam[i].var.val.strVal = (String)ParamList[i];
                }
                else if(ParamList[i] is float || ParamList[i] is double)
                {
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.F4;
                    CmdParam[i].var.val.fVal = Convert.ToSingle(ParamList[i]);
                }
                else
                {
                    // Every other argument is unboxed as int, so only a boxed int works here. A
                    // long, short or enum value throws InvalidCastException.
                    CmdParam[i].var.vt = TELMENIA_VAR_TYPE.I4;
                    CmdParam[i].var.val.nVal = (int)ParamList[i];
                }
            }

            return Invoke(nCmdId, CmdParam, CmdParam.Length);
        }

        int Invoke(int nCmdId, TelmeNiaCmdParam[] aParas, int nParCount)
        {
            if (mDetector == null)
            {
                // Returns 2 without showing any message when no detector is set.
                return 2;
            }

            int nResult = mDetector.Invoke(nCmdId, aParas, nParCount);
            // 0 and 1 both count as success.
            if (nResult != 0 && nResult != 1)
            {
                if (shell != null && shell.ParentUI != null)
                {
                    shell.ParentUI.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(shell.ParentUI, "Failed! Err = " + ErrorHelper.GetErrorDesp(nResult));
                    }));
                }
                else
                {
                    MessageBox.Show("Invoke Failed! Err = " + ErrorHelper.GetErrorDesp(nResult));
                }
            }

            return nResult;
        }
    }
}
