using System.Runtime.InteropServices;

namespace MelsaRia
{
    /// <summary>
    /// Native entry points for office genuine-copy activation. Each DoCertification call should be
    /// paired with CloseCertification, which releases the resources the activation used.
    /// </summary>
    public class DramezaZentitleCertification
    {
        /**
          * @brief 한글, 한셀, 한쇼의 정품 인증을 진행합니다.
          * @param int officeVersion : 정품 인증의 대상 오피스 버전(A110, B110, C110)
          * @return int 성공 시 ret = 0, 실패시 ret = -1
          */
        [DllImport("HncZentitleCertification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DoCertification(
                                                    [MarshalAs(UnmanagedType.I4)]
                                                    int officeVersion
                                                );

        /**
               * @brief 정품 인증에 사용된 리소스를 해제합니다.
               * @return void, 리턴값 없음
               */
        [DllImport("HncZentitleCertification", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseCertification();
    }
}
