/*
 * Subclasses PlcLinkForm to log each tag change to the console and forward it to the static
 * D_OPCTagData_TagDataOnChangeMIS delegate; PLC state events are ignored.
 */
using DeviceDriver_BasicData;
using MesWork;
using System;
using System.Runtime.CompilerServices;

namespace MesDataFunction
{
    public class MesWorkPlc : PlcLinkForm
    {

        public static Action<CustomeEvetnArgs> D_OPCTagData_TagDataOnChangeMIS;

        public override void OPCTagData_TagDataOnChangeMIS(object sender, CustomeEvetnArgs e)
        {
            Console.WriteLine($"【【{e.TagName}【【{e.TagValueBefore}->{e.TagValue}【【{e.TagKeepTime}");
            // Because of the null-conditional call, a change with no subscriber is only logged.
            D_OPCTagData_TagDataOnChangeMIS?.Invoke(e);
        }

        public override void PlcStateEvent(object sender, PlcStateEvetnArgs eState)
        {
        }
    }

}
