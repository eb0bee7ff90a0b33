/*
 * Maps gray values to mAs through one straight-line fit per kV, where gray = Coeff × mAs +
 * Intercept. StudyAlgorithm.CalculateCoeff derives the slope and intercept from two (mAs, gray)
 * samples in a DoseFactor. DoseAlgorithm keeps one Coefficient for each kV, and GetDosemAs inverts
 * the line to estimate mAs from a gray value. TimeCoeff is only stored and read back.
 */
using System;
using System.Collections.Generic;

using iDetector;
using CorrectUI.ViewModel;

namespace CorrectUI
{
    public class Coefficient
    {
        public UInt32 KV;
        public double Coeff;
        public double Intercept;

        public Coefficient(double _coeff, double _intercept, UInt32 _kv)
        {
            Coeff = _coeff;
            Intercept = _intercept;
            KV = _kv;
        }
    }

    public class DoseAlgorithm
    {
        /// <summary>
        /// Keyed by kV, so each kV holds at most one fit.
        /// </summary>
        Dictionary<UInt32,Coefficient> CoeffList;
        private double timeCoeff;
        public double TimeCoeff 
        {
            get
            {
                return timeCoeff;
            }
        }

        public DoseAlgorithm()
        {
            CoeffList = new Dictionary<uint,Coefficient>();
        }

        public void AddCoeffItem(UInt32 _kv, double _coeff, double _intercept)
        {
            // If the kV already has a fit, the existing one is kept and the new values are
            // dropped.
            if (CoeffList.ContainsKey(_kv) == false)
            {
                CoeffList.Add(_kv, new Coefficient(_coeff, _intercept, _kv));
            }
        }

        public void UpdateCoeff(UInt32 _kv, double _coeff, double _intercept)
        {
            if (CoeffList.ContainsKey(_kv))
            {
                // Coefficient is a class, so changing this instance changes the fit stored in the
                // dictionary.
                Coefficient coeff = CoeffList[_kv];
                coeff.Coeff = _coeff;
                coeff.Intercept = _intercept;
            }
            else
            {
                CoeffList.Add(_kv, new Coefficient(_coeff, _intercept, _kv));
            }
        }

        public void UpdateTimeCoeff(double _timeCoeff)
        {
            this.timeCoeff = _timeCoeff;
        }

        public double GetDosemAs(UInt32 _kv, int gray)
        {
            double calc = 0;
            if (CoeffList.ContainsKey(_kv))
            {
                // Solves gray = Coeff × mAs + Intercept for mAs. For example, Coeff 400, Intercept
                // 100 and gray 1000 give 900 / 400 = 2.25, which Math.Round's round-half-to-even
                // turns into 2.2.
                calc = CoeffList[_kv].Coeff == 0? 0 : (gray - CoeffList[_kv].Intercept) / CoeffList[_kv].Coeff;
                calc = Math.Round(calc, 1);
            }
            // Returns 0 when the kV has no fit or its slope is zero.
            return calc;
        }
    }

    /// <summary>
    /// Both gray readings start at 0 and must be filled in before the factor is passed to
    /// CalculateCoeff.
    /// </summary>
    public struct DoseFactor
    {
        public UInt32 KV;
        public double mAs1;
        public double mAs2;
        public int Gray1;
        public int Gray2;

        public DoseFactor(UInt32 _kv, double _mAs1, double _mAs2)
        {
            KV = _kv;
            mAs1 = _mAs1;
            mAs2 = _mAs2;
            Gray1 = 0;
            Gray2 = 0;
        }
    }

    public class StudyAlgorithm
    {
        public static Coefficient CalculateCoeff(DoseFactor item)
        {
            // The gray difference is an int and the mAs difference is a double, so the division is
            // floating point. For example, mAs 1→3 and gray 1000→3000 give k = 1000 and b = 3000 −
            // 3 × 1000 = 0.
            double k = (item.Gray2 - item.Gray1) / (item.mAs2 - item.mAs1);
            double b = k == 0 ? 0 : (item.Gray2 - item.mAs2 * k);

            // Slope and intercept are both rounded to one decimal place.
            return new Coefficient(Math.Round(k, 1) , Math.Round(b, 1),item.KV);
        }
    }
}
