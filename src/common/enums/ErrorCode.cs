using System.Collections.Generic;

namespace sealClient.common.enums
{
    /// <summary>
    /// 签章控件错误码
    /// </summary>
    class ErrorCode
    {
        /// <summary>
        /// Unlisted codes get a generic text from SealService.getErrorMsg.
        /// </summary>
        public static readonly Dictionary<int, string> messages = new Dictionary<int, string>
        {
            { -200, "没有插入智能卡！" },
            { -12, "数字证书已过期！" },
            { -201, "Ukey密码错误！" },
            { -140, "签章未授权，请进行授权！" }
        };
    }
}
