/*
 * Builds a 512-byte image of detector factory attributes and a parallel 512-byte mask, then writes
 * both to a file. A fixed table maps each attribute ID to a byte offset, a byte length and a flag.
 * SetAttr looks the ID up, converts either a text value or a typed variant into bytes, and
 * SetValue copies them into the image, filling the matching mask bytes with 0xFF for flagged
 * fields. Several IDs get their own arithmetic before storage. The image and mask live as long as
 * the instance, so many SetAttr calls build one image before SaveToIfrm or SaveToBin writes it
 * out; a later write to a field overwrites the earlier one, while mask bytes, once set, stay set.
 */
using System;
using System.Collections.Generic;

namespace iDetector
{
    /// <summary>
    /// An instance is bound to one detector ID, which the text overload of SetAttr uses to learn
    /// each attribute's value type; the variant overload carries its own type and does not consult
    /// the detector.
    /// </summary>
    public class FacBinParser
    {
        /// <summary>
        /// Length of both the data image and the mask; every table entry ends at or before it, the
        /// last one (offset 510, length 2) ending exactly at 512.
        /// </summary>
        private const int FACTORY_ROM_LEN = 512;



        private struct AttrPos
        {
            public int AttrID;
            /// <summary>
            /// Position of the field's first byte in both m_data and m_mask, since the two arrays
            /// share one layout.
            /// </summary>
            public int Offset;
            /// <summary>
            /// Bytes reserved for the field; a shorter converted value fills only a prefix, and a
            /// longer one is cut to this length.
            /// </summary>
            public int Length;
            /// <summary>
            /// Non-zero means a write also fills the field's mask bytes with 0xFF; zero leaves the
            /// mask untouched, so such fields stay zero in the mask.
            /// </summary>
            public int Variable;
        };


        /// <summary>
        /// Searched linearly by AttrID on each SetAttr call. Entries are not in ID order and leave
        /// gaps between fields, for example bytes 16, 30 and 31; gap bytes are never written
        /// through the table and stay zero in both arrays, except offsets 290 and 291, which the
        /// 3023 path writes directly. A new entry must keep Offset + Length within 512, or the copy
        /// or the mask loop throws.
        /// </summary>
        private static AttrPos[] AttrPosTable = new AttrPos[]{
            new AttrPos{AttrID =3001/*(Detector Model)*/,Offset =0,Length =2,Variable =0},
            new AttrPos{AttrID =3002/*(Serial Number)*/,Offset =2,Length =4,Variable =0},
            new AttrPos{AttrID =3003/*TFT(Total Pixels Cols)*/,Offset =6,Length =4,Variable =0},
            new AttrPos{AttrID =3004/*TFT(Total Pixels Rows)*/,Offset =10,Length =4,Variable =0},
            new AttrPos{AttrID =3007/*TFT(Gate Dirver)*/,Offset =14,Length =2,Variable =0},
            new AttrPos{AttrID =3008/*TFT(Effective Pixels Cols)*/,Offset =17,Length =4,Variable =0},
            new AttrPos{AttrID =3009/*TFT(Effective Pixels Rows)*/,Offset =21,Length =4,Variable =0},
            new AttrPos{AttrID =3010/*TFT(Pitch)*/,Offset =25,Length =4,Variable =0},
            new AttrPos{AttrID =3103/*TFT(PowerOn Row Count)*/,Offset =29,Length =1,Variable =0},
            new AttrPos{AttrID =3248/*TFT(AEC Pixels Cols)*/,Offset =32,Length =4,Variable =0},
            new AttrPos{AttrID =3249/*TFT(AEC Pixels Rows)*/,Offset =36,Length =4,Variable =0},
            new AttrPos{AttrID =3086/*TFT(Grid Side Capacitance)*/,Offset =40,Length =1,Variable =1},
            new AttrPos{AttrID =3100/*TFT(Initial Gate VH)*/,Offset =41,Length =2,Variable =1},
            new AttrPos{AttrID =3071/*TFT(Gate 600/HD Pulse Width)*/,Offset =44,Length =2,Variable =1},
            new AttrPos{AttrID =3013/*TFT(Gate HD Start To HST)*/,Offset =48,Length =2,Variable =1},
            new AttrPos{AttrID =3047/*TFT(Grid ON Output mode)*/,Offset =50,Length =1,Variable =1},
            new AttrPos{AttrID =3015/*TFT(Grid ONA)*/,Offset =51,Length =1,Variable =1},
            new AttrPos{AttrID =3016/*TFT(Grid ONB)*/,Offset =52,Length =1,Variable =1},
            new AttrPos{AttrID =3017/*TFT(Grid OFF)*/,Offset =53,Length =2,Variable =1},
            new AttrPos{AttrID =3018/*TFT(Grid t OFF)*/,Offset =55,Length =2,Variable =1},
            new AttrPos{AttrID =3019/*TFT(Grid t Switch)*/,Offset =58,Length =1,Variable =1},
            new AttrPos{AttrID =3020/*TFT(Grid Initial OFF)*/,Offset =59,Length =1,Variable =1},
            new AttrPos{AttrID =3129/*TFT(Grid off interval)*/,Offset =66,Length =1,Variable =1},
            new AttrPos{AttrID =3021/*TFT(Grid Initial t OFF)*/,Offset =67,Length =2,Variable =1},
            new AttrPos{AttrID =3023/*TFT(HST Start To LONA)*/,Offset =71,Length =2,Variable =1},
            new AttrPos{AttrID =3025/*TFT(AD Convert Mode)*/,Offset =75,Length =2,Variable =1},
            new AttrPos{AttrID =3029/*TFT(Vref)*/,Offset =84,Length =2,Variable =1},
            new AttrPos{AttrID =3030/*TFT(AD Gain)*/,Offset =86,Length =1,Variable =1},
            new AttrPos{AttrID =3032/*TFT(Vsub Load)*/,Offset =90,Length =1,Variable =1},
            new AttrPos{AttrID =3033/*TFT(LON1)*/,Offset =91,Length =1,Variable =1},
            new AttrPos{AttrID =3034/*TFT(LON2)*/,Offset =92,Length =1,Variable =1},
            new AttrPos{AttrID =3035/*TFT(LON2 Pixel Time)*/,Offset =93,Length =2,Variable =0},
            new AttrPos{AttrID =3036/*TFT(Local IP)*/,Offset =95,Length =4,Variable =0},
            new AttrPos{AttrID =3037/*TFT(Local MAC)*/,Offset =99,Length =6,Variable =0},
            new AttrPos{AttrID =3038/*TFT(Server Monitor Port)*/,Offset =105,Length =2,Variable =0},
            new AttrPos{AttrID =3039/*TFT(Server IP)*/,Offset =107,Length =4,Variable =0},
            new AttrPos{AttrID =3040/*TFT(Server MAC)*/,Offset =111,Length =6,Variable =0},
            new AttrPos{AttrID =3044/*TFT(Sig Steering Mode)*/,Offset =123,Length =1,Variable =1},
            new AttrPos{AttrID =3045/*TFT(Min FMGain)*/,Offset =125,Length =1,Variable =1},
            new AttrPos{AttrID =3046/*TFT(HighI Pixel)*/,Offset =126,Length =3,Variable =1},
            new AttrPos{AttrID =3014/*TFT(Gate HD Pulse Width)*/,Offset =129,Length =1,Variable =1},
            new AttrPos{AttrID =3050/*TFT(Work Mode)*/,Offset =134,Length =1,Variable =1},
            new AttrPos{AttrID =3051/*TFT(SkyRow Current Pixel)*/,Offset =135,Length =2,Variable =1},
            new AttrPos{AttrID =3052/*TFT(ActRow Current Pixel)*/,Offset =137,Length =2,Variable =1},
            new AttrPos{AttrID =3053/*TFT(Current Sampling Speed)*/,Offset =139,Length =1,Variable =1},
            new AttrPos{AttrID =3054/*TFT(AD Channel Current)*/,Offset =140,Length =2,Variable =1},
            new AttrPos{AttrID =3067/*TFT(Grid Width(Reserve))*/,Offset =144,Length =1,Variable =1},
            new AttrPos{AttrID =3068/*TFT(Grid interval)*/,Offset =145,Length =1,Variable =1},
            new AttrPos{AttrID =3066/*TFT(GridALL Interval)*/,Offset =146,Length =1,Variable =1},
            new AttrPos{AttrID =3065/*TFT(GridAToB)*/,Offset =147,Length =1,Variable =1},
            new AttrPos{AttrID =3070/*TFT(Grid Ext Delay)*/,Offset =148,Length =1,Variable =1},
            new AttrPos{AttrID =3080/*TFT(HST_ Fall Delay)*/,Offset =154,Length =1,Variable =1},
            new AttrPos{AttrID =3092/*TFT(Lv0 R)*/,Offset =156,Length =1,Variable =1},
            new AttrPos{AttrID =3118/*TFT(Phase)*/,Offset =157,Length =1,Variable =1},
            new AttrPos{AttrID =3055/*TFT(Grid Start_HDelay)*/,Offset =166,Length =1,Variable =1},
            new AttrPos{AttrID =3056/*TFT(HST Fall_HDelay2)*/,Offset =167,Length =1,Variable =1},
            new AttrPos{AttrID =3057/*TFT(HST Fall_HDelay3)*/,Offset =168,Length =1,Variable =1},
            new AttrPos{AttrID =3058/*TFT(HST Fall_HDelay4)*/,Offset =169,Length =1,Variable =1},
            new AttrPos{AttrID =3059/*TFT(HST Fall_HDelay5)*/,Offset =170,Length =1,Variable =1},
            new AttrPos{AttrID =3060/*TFT(Image Data Rate)*/,Offset =171,Length =4,Variable =1},
            new AttrPos{AttrID =3106/*TFT(HP Num)*/,Offset =175,Length =1,Variable =1},
            new AttrPos{AttrID =3072/*TFT(LON2 Gate Step)*/,Offset =176,Length =1,Variable =1},
            new AttrPos{AttrID =3073/*TFT(LON2 Switch Pixel)*/,Offset =177,Length =1,Variable =1},
            new AttrPos{AttrID =3074/*TFT(Initial LON1 Delay)*/,Offset =178,Length =2,Variable =1},
            new AttrPos{AttrID =3075/*TFT(Source_LONA_OFF_Delay)*/,Offset =180,Length =2,Variable =1},
            new AttrPos{AttrID =3076/*TFT(GON_HD_SetupTime)*/,Offset =182,Length =2,Variable =1},
            new AttrPos{AttrID =3077/*TFT(GON_HD_Inverval)*/,Offset =184,Length =2,Variable =1},
            new AttrPos{AttrID =3078/*TFT(GON_HD_Pulse_Width)*/,Offset =186,Length =1,Variable =1},
            new AttrPos{AttrID =3081/*TFT(LONA_Start_HDelay)*/,Offset =188,Length =2,Variable =1},
            new AttrPos{AttrID =3082/*TFT(LONA_HST_Fall_HDelay2)*/,Offset =190,Length =2,Variable =1},
            new AttrPos{AttrID =3083/*TFT(LONA_HST_Fall_HDelay3)*/,Offset =192,Length =2,Variable =1},
            new AttrPos{AttrID =3084/*TFT(LONA_HST_Fall_HDelay4)*/,Offset =194,Length =2,Variable =1},
            new AttrPos{AttrID =3022/*TFT(LONA_HST_Fall_HDelay5)*/,Offset =196,Length =2,Variable =1},
            new AttrPos{AttrID =3094/*TFT(LONB_Start_HDelay)*/,Offset =200,Length =1,Variable =1},
            new AttrPos{AttrID =3093/*TFT(SKIP_Row_Num)*/,Offset =201,Length =1,Variable =1},
            new AttrPos{AttrID =3117/*TFT(HST Map Enable)*/,Offset =202,Length =14,Variable =1},
            new AttrPos{AttrID =3107/*TFT(SignalNorVariable)*/,Offset =217,Length =1,Variable =1},
            new AttrPos{AttrID =3109/*TFT(DataReorderEnable)*/,Offset =218,Length =1,Variable =1},
            new AttrPos{AttrID =3110/*TFT(VGH Open In Scan)*/,Offset =219,Length =1,Variable =1},
            new AttrPos{AttrID =3108/*TFT(AD ResetTime)*/,Offset =220,Length =1,Variable =1},
            new AttrPos{AttrID =3111/*TFT(Clamp In Scan)*/,Offset =221,Length =1,Variable =1},
            new AttrPos{AttrID =3112/*TFT(AD CDS TIME)*/,Offset =222,Length =1,Variable =1},
            new AttrPos{AttrID =3113/*TFT(ExtTriggerDelay)*/,Offset =223,Length =1,Variable =1},
            new AttrPos{AttrID =3114/*TFT(ClampCloseTime)*/,Offset =224,Length =2,Variable =1},
            new AttrPos{AttrID =3061/*TFT(SignalNorFactor)*/,Offset =226,Length =1,Variable =1},
            new AttrPos{AttrID =3005/*TFT(Row_TIMER)*/,Offset =256,Length =4,Variable =0},
            new AttrPos{AttrID =3006/*TFT(SYS_TIMER)*/,Offset =260,Length =4,Variable =0},
            new AttrPos{AttrID =3115/*TFT(Local Gate Signal)*/,Offset =264,Length =1,Variable =1},
            new AttrPos{AttrID =3120/*TFT(HST Abnormal State protect)*/,Offset =265,Length =1,Variable =1},
            new AttrPos{AttrID =3121/*TFT(Pixel Cycle Adjust Level)*/,Offset =267,Length =1,Variable =0},
            new AttrPos{AttrID =3064/*TFT(Server Start)*/,Offset =270,Length =1,Variable =0},
            new AttrPos{AttrID =3088/*TFT( LON Logic Spacing Time)*/,Offset =271,Length =1,Variable =1},
            new AttrPos{AttrID =3089/*TFT( Gate On 2)*/,Offset =272,Length =1,Variable =1},
            new AttrPos{AttrID =3041/*TFT(Exposure Stop Vsub load)*/,Offset =275,Length =4,Variable =1},
            new AttrPos{AttrID =3097/*TFT(Grid2 Width)*/,Offset =281,Length =2,Variable =1},
            new AttrPos{AttrID =3079/*TFT(Soft Limit Value)*/,Offset =283,Length =1,Variable =1},
            new AttrPos{AttrID =3251/*TFT(AEC Inverval)*/,Offset =292,Length =1,Variable =1},
            new AttrPos{AttrID =3252/*TFT(AEC Width)*/,Offset =293,Length =2,Variable =1},
            new AttrPos{AttrID =3090/*TFT(Preview Vsub1)*/,Offset =295,Length =4,Variable =0},
            new AttrPos{AttrID =3091/*TFT(Preview Vsub2)*/,Offset =299,Length =4,Variable =0},
            new AttrPos{AttrID =3101/*TFT(LONH Preview Gate Step)*/,Offset =303,Length =2,Variable =1},
            new AttrPos{AttrID =3095/*TFT( Sampling Mode)*/,Offset =311,Length =1,Variable =1},
            new AttrPos{AttrID =3096/*TFT( Row Reset Time)*/,Offset =312,Length =1,Variable =1},
            new AttrPos{AttrID =3104/*TFT(Frame head10us Length)*/,Offset =313,Length =1,Variable =1},
            new AttrPos{AttrID =3250/*TFT(IPv6 Address)*/,Offset =314,Length =16,Variable =1},
            new AttrPos{AttrID =3122/*TFT(EnableSoftOutLock)*/,Offset =331,Length =1,Variable =1},
            new AttrPos{AttrID =3126/*TFT(MaxPixelVal)*/,Offset =340,Length =4,Variable =1},
            new AttrPos{AttrID =3127/*TFT(Steering ADOffset)*/,Offset =345,Length =4,Variable =1},
            new AttrPos{AttrID =3253/*TFT( Ad SpecialOffset)*/,Offset =349,Length =1,Variable =1},
            new AttrPos{AttrID =3232/*TFT(Sig Line Map 0)*/,Offset =432,Length =1,Variable =1},
            new AttrPos{AttrID =3233/*TFT(Sig Line Map 1)*/,Offset =433,Length =1,Variable =1},
            new AttrPos{AttrID =3234/*TFT(Sig Line Map 2)*/,Offset =434,Length =1,Variable =1},
            new AttrPos{AttrID =3235/*TFT(Sig Line Map 3)*/,Offset =435,Length =1,Variable =1},
            new AttrPos{AttrID =3236/*TFT(Sig Line Map 4)*/,Offset =436,Length =1,Variable =1},
            new AttrPos{AttrID =3237/*TFT(Sig Line Map 5)*/,Offset =437,Length =1,Variable =1},
            new AttrPos{AttrID =3238/*TFT(Sig Line Map 6)*/,Offset =438,Length =1,Variable =1},
            new AttrPos{AttrID =3239/*TFT(Sig Line Map 7)*/,Offset =439,Length =1,Variable =1},
            new AttrPos{AttrID =3240/*TFT(Sig Line Map 8)*/,Offset =440,Length =1,Variable =1},
            new AttrPos{AttrID =3241/*TFT(Sig Line Map 9)*/,Offset =441,Length =1,Variable =1},
            new AttrPos{AttrID =3242/*TFT(Sig Line Map 10)*/,Offset =442,Length =1,Variable =1},
            new AttrPos{AttrID =3243/*TFT(Sig Line Map 11)*/,Offset =443,Length =1,Variable =1},
            new AttrPos{AttrID =3244/*TFT(Sig Line Map 12)*/,Offset =444,Length =1,Variable =1},
            new AttrPos{AttrID =3245/*TFT(Sig Line Map 13)*/,Offset =445,Length =1,Variable =1},
            new AttrPos{AttrID =3246/*TFT(Sig Line Map 14)*/,Offset =446,Length =1,Variable =1},
            new AttrPos{AttrID =3247/*TFT(Sig Line Map 15)*/,Offset =447,Length =1,Variable =1},
            new AttrPos{AttrID =3200/*TFT(HST Fall)*/,Offset =448,Length =2,Variable =1},
            new AttrPos{AttrID =3201/*TFT(PWCK2_FH0H)*/,Offset =450,Length =2,Variable =1},
            new AttrPos{AttrID =3202/*TFT(PWCK1_FH0L)*/,Offset =452,Length =2,Variable =1},
            new AttrPos{AttrID =3203/*TFT(PWCK2_FH1H)*/,Offset =454,Length =2,Variable =1},
            new AttrPos{AttrID =3204/*TFT(PWCK1_FH1L)*/,Offset =456,Length =2,Variable =1},
            new AttrPos{AttrID =3205/*TFT(PWCK2_FH2H)*/,Offset =458,Length =2,Variable =1},
            new AttrPos{AttrID =3206/*TFT(PWCK1_FH2L)*/,Offset =460,Length =2,Variable =1},
            new AttrPos{AttrID =3207/*TFT(ADCLK_PWCK2)*/,Offset =462,Length =2,Variable =1},
            new AttrPos{AttrID =3208/*TFT(PWCK2_H_TIME)*/,Offset =464,Length =2,Variable =1},
            new AttrPos{AttrID =3209/*TFT(PWCK1_H_TIME)*/,Offset =466,Length =2,Variable =1},
            new AttrPos{AttrID =3210/*TFT(PWCK_PERIOD)*/,Offset =468,Length =2,Variable =1},
            new AttrPos{AttrID =3211/*TFT(PWCK_SETTLE)*/,Offset =470,Length =2,Variable =1},
            new AttrPos{AttrID =3212/*TFT(STOP_ST)*/,Offset =472,Length =2,Variable =1},
            new AttrPos{AttrID =3213/*TFT(STOP_END)*/,Offset =474,Length =2,Variable =1},
            new AttrPos{AttrID =3214/*TFT(DP0_ST)*/,Offset =476,Length =2,Variable =1},
            new AttrPos{AttrID =3215/*TFT(DP0_END)*/,Offset =478,Length =2,Variable =1},
            new AttrPos{AttrID =3216/*TFT(PWTG_ST)*/,Offset =480,Length =2,Variable =1},
            new AttrPos{AttrID =3217/*TFT(PWTG_END)*/,Offset =482,Length =2,Variable =1},
            new AttrPos{AttrID =3218/*TFT(DP1_ST)*/,Offset =484,Length =2,Variable =1},
            new AttrPos{AttrID =3219/*TFT(DP1_END)*/,Offset =486,Length =2,Variable =1},
            new AttrPos{AttrID =3220/*TFT(ST-H2L)*/,Offset =488,Length =2,Variable =1},
            new AttrPos{AttrID =3221/*TFT(DP2L_ST)*/,Offset =490,Length =2,Variable =1},
            new AttrPos{AttrID =3222/*TFT(DP2L_END)*/,Offset =492,Length =2,Variable =1},
            new AttrPos{AttrID =3223/*TFT(DP2R_ST)*/,Offset =494,Length =2,Variable =1},
            new AttrPos{AttrID =3224/*TFT(DP2R_END)*/,Offset =496,Length =2,Variable =1},
            new AttrPos{AttrID =3225/*TFT(ST_H2L_BP)*/,Offset =498,Length =2,Variable =1},
            new AttrPos{AttrID =3226/*TFT(ST1_BP_START)*/,Offset =500,Length =2,Variable =1},
            new AttrPos{AttrID =3227/*TFT(ST1_BP_END)*/,Offset =502,Length =2,Variable =1},
            new AttrPos{AttrID =3228/*TFT(ST2_BP_START)*/,Offset =504,Length =2,Variable =1},
            new AttrPos{AttrID =3229/*TFT(ST2_BP_END)*/,Offset =506,Length =2,Variable =1},
            new AttrPos{AttrID =3230/*TFT(ADCLK_ST)*/,Offset =508,Length =2,Variable =1},
            new AttrPos{AttrID =3231/*TFT(ADCLK_END)*/,Offset =510,Length =2,Variable =1},
        };




        /// <summary>
        /// Image bytes laid out by the table; starts all zero and keeps whatever earlier SetAttr
        /// calls wrote.
        /// </summary>
        private byte[] m_data;
        /// <summary>
        /// One byte per image byte: 0xFF where a flagged field or the extra 3023 word was written,
        /// zero elsewhere.
        /// </summary>
        private byte[] m_mask;
        /// <summary>
        /// Read only by the text overload of SetAttr, to query the attribute's value type.
        /// </summary>
        private int nDetID;

        /// <summary>
        /// Both arrays are allocated at full length, so every field reads as zero until it is set.
        /// </summary>
        public FacBinParser( int DetID)
        {
            nDetID = DetID;
            m_mask = new byte[FACTORY_ROM_LEN];
            m_data = new byte[FACTORY_ROM_LEN];
        }

        /// <summary>
        /// Copies the first pos.Length bytes of data into the image; shorter data fills only its
        /// own length, and any extra bytes are ignored. For example, a four-byte int
        /// written to a two-byte field keeps only its first two bytes, which are the low-order
        /// bytes on little-endian machines. The mask is set to 0xFF over the field's range only for
        /// variable fields.
        /// </summary>
        private void SetValue(byte[] data, AttrPos pos)
        {
            // Math.Min keeps the copy inside both the source and the field; an 8-byte value sent
            // to a 4-byte field copies 4 bytes, and a 3-byte buffer sent to a 14-byte field copies
            // 3.
            Array.Copy(data, 0, m_data, pos.Offset, Math.Min(data.Length, pos.Length));
            if (pos.Variable > 0)
            {
                // The loop marks the whole declared field even when data is shorter, so a 14-byte
                // field given 3 bytes gets 14 mask bytes of 0xFF while image bytes 3 to 13 keep
                // their previous values.
                for (int i = pos.Offset; i < pos.Offset + pos.Length; i++)
                {
                    m_mask[i] = (byte)(0xFF);
                }
            }
            
        }

        /// <summary>
        /// Writes a 16-bit value in machine byte order at a raw offset outside the table and marks
        /// its two mask bytes whatever the table's flags say.
        /// </summary>
        private void SetShortValue(ushort data, int pos)
        {
            byte[] buf = BitConverter.GetBytes(data);
            Array.Copy(buf, 0, m_data, pos, buf.Length);

            for (int i = pos; i < pos + buf.Length; i++)
            {
                m_mask[i] = (byte)(0xFF);
            }
        }


        /// <summary>
        /// Parses text into the attribute's field. The value type is not read from the text but
        /// from the variant that SdkInterface.GetAttr fills for this detector and ID. Unparseable
        /// text is skipped without notice, and an ID that is not in the table writes nothing.
        /// Unlike the variant overload, the loop keeps scanning after a match, so a failed numeric
        /// or dotted-address parse just ends the search with no write.
        /// </summary>
        public void SetAttr(int nAttrID, string strVal)
        {
            foreach (AttrPos pos in AttrPosTable)
            {
                if (pos.AttrID != nAttrID)
                {
                    continue;
                }

                // Only the vt tag of vCfgVal is read; its value is ignored.
                TelmeNiaVariant vCfgVal = new TelmeNiaVariant();
                SdkInterface.GetAttr(nDetID, nAttrID, ref vCfgVal);

                if (vCfgVal.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_FLOAT)
                {
                    float fVal;
                    // float.TryParse without a format provider uses the current culture, so the
                    // decimal separator in strVal must match it.
                    if (!float.TryParse(strVal, out fVal))
                    {
                        continue;
                    }

                    if (nAttrID == 3029 || nAttrID == 3529)
                    {//3029/3529
                        // Maps the float onto an integer code, rounding by adding 0.5 before the
                        // cast truncates. Traced: 0.65 gives 965 + 0.5, stored as 965; 1.7 gives
                        // 965 - 865.0 + 0.5, about 100.5, stored as 100. The int's first two bytes
                        // go into the 2-byte field at offset 84.
                        int nTmpData = (int)(965 - (fVal - 0.65f) * 865 / 1.0500001f + 0.5f);
                        byte[] val = BitConverter.GetBytes(nTmpData);
                        SetValue(val, pos);
                    }
                    else
                    {
                        // Stores the four bytes of the float; a field shorter than four bytes
                        // keeps only the leading bytes, so only a 4-byte field holds a complete
                        // float.
                        byte[] val = BitConverter.GetBytes(fVal);
                        SetValue(val, pos);
                    }
                }
                else if (vCfgVal.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_INT)
                {
                    int dVal;
                    // Text outside the int range also fails here and leaves the field unchanged.
                    if (!int.TryParse(strVal, out dVal))
                    {
                        continue;
                    }

                    if (nAttrID == 3071 || nAttrID == 3571)
                    {//3071/3571
                        // Scales the input by 60 before storing, so 5 becomes 300; the field is 2
                        // bytes, so results above 65535 lose their high bytes.
                        dVal *= 60;
                    }
                    else if (nAttrID == 3018 || nAttrID == 3518)
                    {//3018/3518
                        // Keeps only the low 16 bits, so -1 becomes 65535 and 70000 becomes 4464,
                        // matching the 2-byte field.
                        dVal &= 0xffff;
                    }
                    else if (nAttrID == 3046 || nAttrID == 3546)
                    {//3046/3546
                        // Builds three bytes, lowest first, by shifting, so the layout does not
                        // depend on machine byte order: 0x123456 is stored as 56 34 12. Bits above
                        // 24 are dropped.
                        byte[] buf1 = new byte[3]; //0-3046/3546
                        buf1[0] = (byte)dVal;
                        buf1[1] = (byte)(dVal >> 8);
                        buf1[2] = (byte)(dVal >> 16);
                        SetValue(buf1, pos);
                        // Skips the shared int store below, which would copy the machine-order int
                        // over the same three bytes.
                        continue;
                    }
                    else if (nAttrID == 3023 || nAttrID == 3523)
                    {//3023/3523
                        // Splits the value into 16-bit halves: the high half goes to offset 290,
                        // which no table entry covers, and the low half goes to the 2-byte table
                        // field. For example, 0x00012345 writes 0x0001 at 290 and 0x2345 at offset
                        // 71.
                        ushort dVal2 = (ushort)(dVal >> 16);
                        SetShortValue(dVal2, 290);
                        dVal &= 0xffff;
                    }
                    else if (nAttrID == 3022 || nAttrID == 3522)
                    {//3022/3522
                        // Keeps the remainder modulo 1000, so 12345 becomes 345; the C# remainder
                        // keeps the sign, so -1234 becomes -234.
                        dVal %= 1000;
                    }

                    // BitConverter uses machine byte order; only the first pos.Length bytes are
                    // kept, and on little-endian machines those are the low-order bytes.
                    byte[] buf = BitConverter.GetBytes(dVal);
                    SetValue(buf, pos);
                }
                else if (vCfgVal.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_STRING)
                {
                    // For text-typed attributes, the ID alone chooses among dotted four-part
                    // values, twelve-digit hex values and raw text.
                    switch (nAttrID)
                    {
                        case 3036:
                        case 3536:
                        case 3039:
                        case 3539:
                        case 3041:
                        case 3541:
                        case 3127:
                        case 3623:
                            {
                                //IP
                                string[] result = strVal.Split('.'); //以“.”作为分隔符  
                                // Fewer than four dot-separated parts ends the whole call at once;
                                // parts after the fourth are ignored, so "10.0.0.1.9" is stored as
                                // 10.0.0.1.
                                if (result.Length < 4)
                                {
                                    return;
                                }

                                int nR1 = 0, nR2 = 0, nR3 = 0, nR4 = 0;
                                if (!(int.TryParse( result[0], out nR1) 
                                    && int.TryParse(result[1], out nR2)
                                    && int.TryParse(result[2], out nR3)
                                    && int.TryParse(result[3], out nR4)))
                                {
                                    // A non-numeric part leaves the field unchanged and lets the
                                    // scan go on.
                                    break;
                                }

                                byte[] buf = new byte[4];
                                // Each part is cast to a byte with no range check and keeps its
                                // low 8 bits, so 300 becomes 44 and -1 becomes 255. Parts are
                                // stored in written order, with the first part at the lowest
                                // offset.
                                buf[0] = (byte)nR1;
                                buf[1] = (byte)nR2;
                                buf[2] = (byte)nR3;
                                buf[3] = (byte)nR4;
                                SetValue(buf, pos);
                                break;
                            }
                        case 3037:
                        case 3537:
                        case 3040:
                        case 3540:
                            {
                                // Twelve hex digits with no separators are required; any other
                                // length ends the call with no write.
                                if (strVal.Length != 12)
                                {
                                    return;
                                }
                                byte[] buf = new byte[6];
                                for (int i = 0; i < 6; i++)
                                {
                                    // Each pair of characters is read as one hex byte, so
                                    // "0011AABBCCDD" gives 00 11 AA BB CC DD. A non-hex character
                                    // makes Convert.ToByte throw FormatException, which leaves
                                    // SetAttr before anything is written.
                                    buf[i] = Convert.ToByte(strVal.Substring(i * 2, 2), 16);
                                }
                                SetValue(buf, pos);
                            }
                            break;
                        default:
                            {
                                if (nAttrID == 3250 || nAttrID == 3748)
                                {//IP6
                                    // The UTF-8 bytes of the text are stored in reversed order. At
                                    // most 16 bytes are copied.
                                    byte[] buf = new byte[strVal.Length];
                                    buf = System.Text.UTF8Encoding.UTF8.GetBytes(strVal);
                                    // The whole byte array is reversed and then its first 16 bytes
                                    // are copied, so text longer than 16 bytes keeps only its last
                                    // 16 bytes, in reverse. "fe80::1" puts the bytes of "1::08ef"
                                    // in the field's first seven bytes and leaves the other nine
                                    // as they were.
                                    Array.Reverse(buf);
                                    SetValue(buf, pos);
                                }
                                else
                                {
                                    // Other strings are stored as their raw UTF-8 bytes, truncated
                                    // to the field length.
                                    byte[] buf = System.Text.UTF8Encoding.UTF8.GetBytes(strVal);
                                    SetValue(buf, pos);
                                }
                            }
                            break;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Stores a typed variant. The conversions match the text overload, but the variant's own
        /// vt tag chooses the branch, no detector query is made, and each completed write returns
        /// at once. A variant whose vt is not float, int or string writes nothing.
        /// </summary>
        public void SetAttr(int nAttrID, TelmeNiaVariant var)
        {
            foreach (AttrPos pos in AttrPosTable)
            {
                if (pos.AttrID != nAttrID)
                {
                    continue;
                }

                if (var.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_FLOAT)
                {
                    float fVal = var.val.fVal;

                    if (nAttrID == 3029 || nAttrID == 3529)
                    {//3029/3529
                        // Same mapping as the text overload: 0.65 stores 965 and 1.7 stores 100.
                        int nTmpData = (int)(965 - (fVal - 0.65f) * 865 / 1.0500001f + 0.5f);
                        byte[] val = BitConverter.GetBytes(nTmpData);
                        SetValue(val, pos);
                    }
                    else
                    {
                        byte[] val = BitConverter.GetBytes(var.val.fVal);
                        SetValue(val, pos);
                    }

                    return ;
                }
                else if (var.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_INT)
                {
                    // Each special case below repeats the arithmetic of the text overload; the two
                    // overloads must be changed together or the same input will store different
                    // bytes depending on how it arrives.
                    int dVal = var.val.nVal;
                    if (nAttrID == 3071 || nAttrID == 3571)
                    {//3071/3571
                        dVal *= 60;
                    }
                    else if (nAttrID == 3018 || nAttrID == 3518)
                    {//3018/3518
                        dVal &= 0xffff;
                    }
                    else if (nAttrID == 3046 || nAttrID == 3546)
                    {//3046/3546
                        byte[] buf1 = new byte[3]; //0-3046/3546
                        buf1[0] = (byte)dVal;
                        buf1[1] = (byte)(dVal >> 8);
                        buf1[2] = (byte)(dVal >> 16);
                        SetValue(buf1, pos);
                        return ;
                    }
                    else if (nAttrID == 3023 || nAttrID == 3523)
                    {//3023/3523
                        // As in the text overload, the high 16 bits go to the untabled offset 290
                        // and its mask, and the low 16 bits go to offset 71.
                        ushort dVal2 = (ushort)(dVal >> 16);
                        SetShortValue(dVal2, 290);
                        dVal &= 0xffff;
                    }
                    else if (nAttrID == 3022 || nAttrID == 3522)
                    {//3022/3522
                        dVal %= 1000;
                    }

                    byte[] buf = BitConverter.GetBytes(dVal);
                    SetValue(buf, pos);
                    return;
                }
                else if (var.vt == TELMENIA_VAR_TYPE.TELMENIA_VAR_STRING)
                {
                    switch (nAttrID)
                    {
                        case 3036:
                        case 3536:
                        case 3039:
                        case 3539:
                        case 3041:
                        case 3541:
                        case 3127:
                        case 3623:
                            {
                                //IP
                                string[] result = var.val.strVal.Split('.'); //以“.”作为分隔符 

                                // Fewer than four parts ends the call; extra parts are ignored.
                                if (result.Length < 4)
                                {
                                    return;
                                }

                                int[] vals = new int[4];
                                if (int.TryParse(result[0], out vals[0])
                                    && int.TryParse(result[1], out vals[1])
                                    && int.TryParse(result[2], out vals[2])
                                    && int.TryParse(result[3], out vals[3]))
                                {

                                    byte[] buf = new byte[4];
                                    // Parts are cast to bytes without a range check, so 256
                                    // becomes 0.
                                    buf[0] = (byte)vals[0];
                                    buf[1] = (byte)vals[1];
                                    buf[2] = (byte)vals[2];
                                    buf[3] = (byte)vals[3];
                                    SetValue(buf, pos);
                                    return;
                                }

                                // Reached only when a part is not a number; the switch is left
                                // with no write, and the scan continues.
                                break;
                            }
                        case 3037:
                        case 3537:
                        case 3040:
                        case 3540:
                            {
                                if (var.val.strVal.Length != 12)
                                {
                                    return;
                                }
                                byte[] buf = new byte[6];
                                for (int i = 0; i < 6; i++)
                                {
                                    // A non-hex pair throws FormatException out of SetAttr before
                                    // SetValue runs.
                                    buf[i] = Convert.ToByte(var.val.strVal.Substring(i * 2, 2), 16);
                                }
                                SetValue(buf, pos);
                            }
                            return;
                        default:
                            {
                                if (nAttrID == 3250 || nAttrID == 3748)
                                {//IPv6
                                    byte[] buf = new byte[var.val.strVal.Length];
                                    buf = System.Text.UTF8Encoding.UTF8.GetBytes(var.val.strVal);
                                    // Reversal before the 16-byte copy keeps the tail of long
                                    // text, as in the text overload.
                                    Array.Reverse(buf);
                                    SetValue(buf, pos);
                                }
                                else
                                {
                                    byte[] buf = System.Text.UTF8Encoding.UTF8.GetBytes(var.val.strVal);
                                    SetValue(buf, pos);
                                }
                            }
                            return;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Writes two sections: first the 512 data bytes followed by the 512 mask bytes as one
        /// 1024-byte section, then the 16-byte MD5 hash of exactly those 1024 bytes. Swapping data
        /// and mask changes both the section and the hash.
        /// </summary>
        public void SaveToIfrm(string strFilePath)
        {
            //保存数据区
            List<byte> lstData = new List<byte>();
            lstData.AddRange(m_data);
            lstData.AddRange(m_mask);
            FactoryConfigFile fconf = new FactoryConfigFile();
            fconf.AddSection(lstData.ToArray());

            //计算MD5校验值
            System.Security.Cryptography.MD5 md5Obj = System.Security.Cryptography.MD5.Create();
            // The hash reflects the image and mask at the moment of saving; a later SetAttr call
            // changes the state but not a file already written.
            byte[] arrHash = md5Obj.ComputeHash(lstData.ToArray());

            fconf.AddSection(arrHash);

            // Neither save method changes m_data or m_mask, so both can be called on one instance
            // and more SetAttr calls can follow.
            fconf.Save(strFilePath);
        }

        /// <summary>
        /// Writes the data and then the mask as two separate additions, with no hash, unlike
        /// SaveToIfrm.
        /// </summary>
        public void SaveToBin(string strFilePath)
        {
             FactoryConfigBin fconf = new FactoryConfigBin();

              fconf.AddData(m_data);
              fconf.AddData(m_mask);

            fconf.Save(strFilePath);
        }

    }
}
