using System.Data.SQLite;

namespace FChat.Data
{
    public enum ChatMessageType
    {
        //文本
        Text = 0,
        //图片
        Image = 1,
        //文件
        File = 2,
        //声音
        Voice = 3,
        //商品
        Product = 4,
        //订单
        Order = 5,
        //系统消息
        System = 7,


    };

    public enum MessageDirection
    { 
        ChatUnknow = 0,
        //来自对方聊天
        ChatFrom = 1,
        //往对方聊天
        ChatTo =2 ,
        System = 3
    }


    public enum MuiltContentType
    {
        //文本
        Text = 0,
        //表情
        Emoji = 1,
        //网址
        Url = 2
    }
}
