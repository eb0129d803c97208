namespace Print.RFID
{
    public enum RFIDCommands
    {
        /// <summary>
        /// 获取RFID状态
        /// </summary>
        GetState = 0X00,
        /// <summary>
        /// 快速进纸到RFID所在位置
        /// </summary>
        GotoRFIDArea = 0X01,
        /// <summary>
        /// 从RFID所在位置回退到打印起点位置
        /// </summary>
        BackToPrintStartPosition = 0x02,
        /// <summary>
        /// 打印
        /// </summary>
        Print = 0x03,
        /// <summary>
        /// 读取RFID写入失败的记录
        /// </summary>
        ReadRFIDWriteFailedRecords = 0x04,
        /// <summary>
        /// 读取卡片信息
        /// </summary>
        ReadCardInfo = 0x38,
        /// <summary>
        /// 读取块数据
        /// </summary>
        ReadBlockInfo = 0x39,
        /// <summary>
        /// 写入块数据
        /// </summary>
        WriteBlockInfo = 0x3A,
        /// <summary>
        /// 打印时写入块数据
        /// </summary>
        WriteBlockInfoOnPrinting = 0x3B,
        /// <summary>
        /// 单次寻标
        /// </summary>
        InventoryOnce = 0X60,
        /// <summary>
        /// 读取标签内容
        /// </summary>
        ReadTagInfo = 0X61,
        /// <summary>
        /// 写入标签内容
        /// </summary>
        WriteTagInfo = 0X62,
        /// <summary>
        /// 锁定标签
        /// </summary>
        TagLock = 0X63,
        /// <summary>
        /// 注销标签
        /// </summary>
        TagKill = 0X64,
        /// <summary>
        /// 功率设置
        /// </summary>
        TxPowerSet = 0X65,
        /// <summary>
        /// 过滤器设置
        /// </summary>
        FilterSet = 0X66,
        /// <summary>
        /// 过滤读
        /// </summary>
        FilterTagRead = 0X67,
        /// <summary>
        /// 过滤写
        /// </summary>
        FilterTagWrite = 0X68,
        /// <summary>
        /// 过滤锁定
        /// </summary>
        FilterTagLock = 0X69,
        /// <summary>
        /// 过滤注销
        /// </summary>
        FilterTagKill = 0X6A,
        /// <summary>
        /// 打印时写标签
        /// </summary>
        WriteOnPrintingTag = 0X6B,
        /// <summary>
        /// 持续寻标
        /// </summary>
        TagContinuousInventory = 0X6C, 
    }
}
