/*
 * Defines an exception that carries a numeric business code with its message. Constructors given
 * no code use 4000 and those given no message use 失败, the same defaults CustomResult.failed
 * applies.
 */
using System;

namespace sealClient.exception
{
    /// <summary>
    /// 业务异常
    /// </summary>
    class BusinessException:Exception
    {
        private int code;

        public BusinessException():base("失败")
        {
            this.code = 4000;
        }
        public BusinessException(int code) : base("失败")
        {
            this.code = code;
        }

        public BusinessException(string msg) : base(msg)
        {
            this.code = 4000;
        }

        public BusinessException(int code, string msg):base(msg)
        {
            this.code = code;
        }

        public int getCode()
        {
            return this.code;
        }
    }
}
