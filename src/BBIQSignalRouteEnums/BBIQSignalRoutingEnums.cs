/*
 * Names the four baseband I/Q input terminals and the input routes; route values form a two-bit
 * mask, with BothInputs 3 equal to Input1 2 plus Input2 1.
 */
namespace HADS.BBIQSignalRouteEnums
{
    #region Enumerations

    public enum BBIQInputEnum
    {
        I_Input,
        IBar_Input,
        Q_Input,
        QBar_Input

    };

    public enum BBIQInputRouteEnum
    {
        BothInputs = 3,
        Input1     = 2,
        Input2     = 1,
        NoInputs   = 0,
    };
    #endregion
}
