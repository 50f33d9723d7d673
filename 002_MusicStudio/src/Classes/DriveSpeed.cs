/*
 * A drive speed shown in the UI, either as fixed text or as a number with a unit. ToString uses
 * the text when there is any. Otherwise it formats the number for the x and kB units, for example
 * 7 as "7x" and 52.5 as "52.5x", and falls back to the enum name for any other unit.
 */
using Adav2.Interop.Types;

namespace MusicStudio.Classes
{
    public class DriveSpeed : BaseBindingItem
    {
        public DriveSpeed(double speed, DriveSpeedUnits driveSpeedUnit)
        {
            Speed = speed;
            this.driveSpeedUnit = driveSpeedUnit;
        }

        public DriveSpeed(double speed, string text)
        {
            Speed = speed;
            formatedText = text;
        }

        public double Speed
        {
            get;
            set;
        }
        public DriveSpeedUnits DriveSpeedUnits
        {
            get
            {
                return driveSpeedUnit;
            }
            set
            {
                driveSpeedUnit = value;
            }
        }
        public override string ToString()
        {
            if (formatedText != null)
            {
                return formatedText;
            }
            else
            if (driveSpeedUnit == DriveSpeedUnits.DSU_X)
            {
                return string.Format("{0:0.#}x", Speed);
            }
            else
            if (driveSpeedUnit == DriveSpeedUnits.DSU_KB)
            {
                return string.Format("{0:0.#}kB/s", Speed);
            }
            else
            {
                return driveSpeedUnit.ToString();
            }
        }

        string formatedText;
        /// <summary>
        /// The unit defaults to DSU_X, so a text speed whose text is null is still shown as an "x"
        /// value.
        /// </summary>
        DriveSpeedUnits driveSpeedUnit = DriveSpeedUnits.DSU_X;
    }
}
