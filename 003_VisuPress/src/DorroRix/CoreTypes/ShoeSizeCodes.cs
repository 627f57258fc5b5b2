/*
 * Holds a left and a right shoe size code as integers, with -1 meaning unset, and offers them as
 * one text of the form "left/right". Codes are written and read by their PlantaPressVariants
 * Stringified text, compared without regard to case, or else as plain integers. Setting the text
 * parses it into both codes. Each side setter raises PropertyChanged for that side and for the
 * combined text.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using VisuPress.Extensions;

namespace VisuPress.CoreTypes
{
    public class ShoeSizeCodes : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Both codes start at -1, the unset marker that ShoeSizeCodesText turns into an empty
        /// text.
        /// </summary>
        protected int m_nShoeSizeCodeLeft = -1;
        private int m_nShoeSizeCodeRight = -1;

        private char m_cLeftRightSeperator = '/';

        public ShoeSizeCodes()
        {
            this.ShoeSizeCodeLeft = -1;
            this.ShoeSizeCodeRight = -1;
        }
        public ShoeSizeCodes(string shoeSizeCodesText)
        {
            // The text goes through the ShoeSizeCodesText setter, which defines the accepted
            // forms.
            this.ShoeSizeCodesText = shoeSizeCodesText;
        }
        public ShoeSizeCodes(PlantaPressVariants leftSide, PlantaPressVariants rightSide)
        {
            this.ShoeSizeCodeLeft = (int)leftSide;
            this.ShoeSizeCodeRight = (int)rightSide;
        }
        public ShoeSizeCodes(ShoeSizeCodes other)                  // Copy Ctor
        {
            this.LeftRightSeperator = other.LeftRightSeperator;
            this.ShoeSizeCodeLeft = other.ShoeSizeCodeLeft;
            this.ShoeSizeCodeRight = other.ShoeSizeCodeRight;
        }
        public string ShoeSizeCodesText
        {
            get
            {
                // Both sides unset gives "". With one side unset, the set side is written on both,
                // so left X and right -1 yields "X/X", which reads back with both sides set. If
                // Stringified throws, the code's number is written instead; when both sides are
                // set, a failure on either side writes both as numbers.
                string strShoeSizeCodeLeft = "";
                string strShoeSizeCodeRight = "";
                if(ShoeSizeCodeLeft == -1 && ShoeSizeCodeRight == -1)
                {
                    return "";
                }
                if (ShoeSizeCodeLeft != -1 && ShoeSizeCodeRight == -1)
                {
                    try
                    {
                        strShoeSizeCodeLeft = ((PlantaPressVariants)ShoeSizeCodeLeft).Stringified();
                    }
                    catch (Exception)
                    {
                        strShoeSizeCodeLeft = ShoeSizeCodeLeft.ToString();
                    }
                    strShoeSizeCodeRight = strShoeSizeCodeLeft;
                }
                else if (ShoeSizeCodeLeft == -1 && ShoeSizeCodeRight != -1)
                {
                    try
                    {
                        strShoeSizeCodeRight = ((PlantaPressVariants)ShoeSizeCodeRight).Stringified();
                    }
                    catch (Exception)
                    {
                        strShoeSizeCodeRight = ShoeSizeCodeRight.ToString();
                    }
                    strShoeSizeCodeLeft = strShoeSizeCodeRight;
                }
                else
                {
                    try
                    {
                        strShoeSizeCodeLeft = ((PlantaPressVariants)ShoeSizeCodeLeft).Stringified();
                        strShoeSizeCodeRight = ((PlantaPressVariants)ShoeSizeCodeRight).Stringified();
                    }
                    catch (Exception)
                    {
                        strShoeSizeCodeLeft = ShoeSizeCodeLeft.ToString();
                        strShoeSizeCodeRight = ShoeSizeCodeRight.ToString();
                    }
                }
                return strShoeSizeCodeLeft + LeftRightSeperator.ToString() + strShoeSizeCodeRight;
            }
            set
            {
                // Null or empty text sets both codes to -1. A single token sets both sides alike;
                // with two or more tokens only the first two count. Each token is tried first as
                // variant text, then as an integer, else that side becomes -1. For example,
                // "42/abc", if neither token is variant text, sets left 42 and right -1.
                int newLeft = -1;
                int newRight = -1;
                if(value != null && value != "")
                {
                    string[] values = value.Split(LeftRightSeperator);
                    if(values.Length == 1)  /* left and right are identical */
                    {
                        int intVal = -1;
                        PlantaPressVariants ppVar = ConvertStringToPlantaPressVariant(values[0]);
                        if(ppVar != PlantaPressVariants.Unknown)
                        {
                            newLeft = (int)ppVar;
                            newRight = (int)ppVar;
                        }
                        else if(int.TryParse(values[0], out intVal))
                        {
                            newLeft = intVal;
                            newRight = intVal;
                        }
                    }
                    else if(values.Length >= 2)
                    {
                        int intVal = -1;
                        PlantaPressVariants ppVar = ConvertStringToPlantaPressVariant(values[0]);
                        if (ppVar != PlantaPressVariants.Unknown)
                        {
                            newLeft = (int)ppVar;
                        }
                        else if (int.TryParse(values[0], out intVal))
                        {
                            newLeft = intVal;
                        }

                        int intVal2 = -1;
                        ppVar = ConvertStringToPlantaPressVariant(values[1]);
                        if (ppVar != PlantaPressVariants.Unknown)
                        {
                            newRight = (int)ppVar;
                        }
                        else if (int.TryParse(values[1], out intVal2))
                        {
                            newRight = intVal2;
                        }
                    }
                }
                ShoeSizeCodeLeft = newLeft;
                ShoeSizeCodeRight = newRight;

                // The side setters above have already announced the text; this raises it once
                // more.
                NotifyPropertyChanged("ShoeSizeCodesText");
            }
        }
        public int ShoeSizeCodeLeft
        {
            get
            {
                return m_nShoeSizeCodeLeft;
            }
            set
            {
                // Each side setter also announces ShoeSizeCodesText, since that text is computed
                // from both codes.
                m_nShoeSizeCodeLeft = value;
                NotifyPropertyChanged("ShoeSizeCodeLeft");
                NotifyPropertyChanged("ShoeSizeCodesText");
            }
        }
        public int ShoeSizeCodeRight
        {
            get
            {
                return m_nShoeSizeCodeRight;
            }
            set
            {
                m_nShoeSizeCodeRight = value;
                NotifyPropertyChanged("ShoeSizeCodeRight");
                NotifyPropertyChanged("ShoeSizeCodesText");
            }
        }
        protected virtual char LeftRightSeperator
        {
            get
            {
                return m_cLeftRightSeperator;
            }
            private set
            {
                m_cLeftRightSeperator = value;
                NotifyPropertyChanged("ShoeSizeCodeLeft");
                NotifyPropertyChanged("ShoeSizeCodeRight");
                NotifyPropertyChanged("ShoeSizeCodesText");
            }
        }
        /// <summary>
        /// Returns the first enum value whose Stringified text equals the input ignoring case, or
        /// Unknown when none does; the setter then tries the token as an integer. A null input
        /// throws at ToLower.
        /// </summary>
        public static PlantaPressVariants ConvertStringToPlantaPressVariant(string strShoeSize)
        {
            foreach(PlantaPressVariants enumVal in Enum.GetValues(typeof(PlantaPressVariants)))
            {
                string strPlantaPressVariant = enumVal.Stringified();
                if (strShoeSize.ToLower() == strPlantaPressVariant.ToLower())
                {
                    return (PlantaPressVariants)enumVal;
                }
            }
            return PlantaPressVariants.Unknown;
        }
    }
}
