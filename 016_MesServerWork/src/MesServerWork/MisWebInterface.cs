using System;

namespace MesServerWork
{
    /// <summary>
    /// Answers a terminal message "MES|command|station|value" with the data the terminal shows
    /// for that command, from 004's MesWebFun_base; "" for a command it has no function for.
    /// </summary>
    public class MisWebInterface
    {
        public string WebSocket_Function(string message)
        {
            string[] fields = message.Split('|');
            string opName = fields[2];
            switch (fields[1])
            {
                case "ShowMoby": return MesWebFun_base.MesWebFun_base.MobySelect(opName);
                case "PicShow": return MesWebFun_base.MesWebFun_base.PictureShow(opName);
                case "MaterialList": return MesWebFun_base.MesWebFun_base.MaterialList(opName);
                case "ProcessList": return MesWebFun_base.MesWebFun_base.ProcessList(opName);
                case "ShaftPosition": return MesWebFun_base.MesWebFun_base.ShaftPosition_Select(opName);
                case "ShowQuality": return MesWebFun_base.MesWebFun_base.Quality_Select(opName);
                case "OrderFormList": return MesWebFun_base.MesWebFun_base.OrderFormList(opName);
                case "Notice": return MesWebFun_base.MesWebFun_base.ShowWindowNotice(opName);
                case "MaterialCheckPosition": return MesWebFun_base.MesWebFun_base.MaterialCheckPosition(opName);
                default: return "";
            }
        }
    }
}
