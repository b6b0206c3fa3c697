/*
 * Declares an internal class whose only method has an empty body.
 */
using MisDataFunDll;
using MisDataSaveDate;
using DeviceDriver_BasicData;


namespace MesServerFunctions
{
    class Function1053
    {
        void aa()
        {


        }
    }
}
