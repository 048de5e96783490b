using System;
using System.Security.Cryptography;
using System.Text;

namespace telvolia.Helper
{
    /// <summary>
    /// 机器密码以 RSA（OAEP SHA-256）加密并 Base64 编码传输；此处持有本项目生成的私钥，公钥在服务器端
    /// </summary>
    public static class RsaFixed
    {
        private const string PrivateKeyPem = @"
-----BEGIN PRIVATE KEY-----
MIIEvAIBADANBgkqhkiG9w0BAQEFAASCBKYwggSiAgEAAoIBAQCITr7c/Z2Wa1mM
h/sUqhEhNq6WRD5nq6VF2dAwmDhMYbXf8G2fp5w+el8ry/L5H5tDi0C4KtM45JFp
rRp0HTRwIjUTMJF4DKRBFcWaP1JtMIleeIHrkreFAxaGUih4ONmrM2In6tIqpag9
PdbEP9rD/Y17KKhw05p6oDVxK7L5qmHVqB89cuAc9fahfywuWw6FA04dtHKod+za
U2a/mgf6r7wfcQp2S1lfB74j6dVgMPfcv2uVG4J/hQbyAC05zIkLIVPtBak//yoU
+X8TG23veCYm9Yg0AjME8SIN6qjin1lQDSTS6FEUM0QzVegpBVJ+Jp+osfHlSgpn
d5OAdZ0ZAgMBAAECggEAQS8LJipgbJj8k3BJ2Xl0xKHePrz27OPQHwXJAhwhPCGz
9JoJCoMAfH5PueWH1avQN65FrmzIYtonUdZ2opV+yKsLH5in0DWXbQqI2zkx5UaD
Qrq1Qp8AhSrTYDu0370sFqt1Yqpwg/WBbXv/kw0IRJahzIZGeuIuazrnI64moi6u
dSuWEkY8yM0HrWEa94R/ZpxPPokjhvxycoiY4ucYIJDrgS9p2RO9o07vi23hp1gr
92LBDmhXM+hQb87HxI2STzE8CYxzWXNpOGqV9dPeab31rzvrox0p+QlXYrawaNI9
ieg5Tlz9tmEcv6dITmT4iAYmu+Rz1lzdZqf6ah4w4wKBgQC+c15CbWoBndcbDq5d
FvZDSysG7dpRoPgFzCkgCOxjikxloqW9LUFSEQaBPPs24+Fh745z3N+7nofLhuyI
TCK/0bHQroqRLdHGaDR/jM7fXCQy9xHr+I9Yjed2S7dxe34/lUkbj+NQ1G9B+lSY
Um+UG8g2ai60AeQ3pC76k+1c0wKBgQC3ONNd0g3FCAxKjrqrfy9ht/l/+oWbR6En
AFojqL06MB5+lLhLPDGYH/3waBlHD+Gxwns10GiXcoU2OOJzJMfLJ22ZcoihOwZq
sm180tmfTalBtCVf6rj3NS+kYdNDCd/JnggOa11ZYx+vX4Gg89iENIwGbm5EhLVp
2j7r32m64wKBgH6LdcQ5o0gzsqwd0ymziioolgximr/Gb0aa43CPvVJeoGif6/SJ
T2/SNDpHZLySKj3CySqfRmIJ8j0AB8aAoE5IbRg2AYh5o3tr3gYqb4LmXH8ov9XF
MKosj/GAWgGjhr2E2jDgKLCaltqGFROpIs6MrznI0AN3hkaaZ0TEaeFVAoGAEnZ7
dhzQnmYtNuYjEV0DnUk4rxjDld4l8xQqASXjy5VFvWOnHo22QaoXoL4crfh/ubXr
TITvxTMZEVmyGABA0cvrU2cjNXwJLX9FYSquG0tsHt7UVVIFyYNmhZ4F999q2Zo/
HZTcF0HR045ANcPcsZXJ9mvyWJ022q/PX11n/hkCgYAY8hBCS/7gM9AF185q5Ial
SAXd3L6HNJaRUDNml0vZ8XX8PM+xS4QGCJMeUDXVg3q9+ihK5b4P/sLHWb/I3KdA
p3B2K0AJtjiOnOdMtvCuNnPL0ZvreCOW3HvU/0tOBha82u9a+4s32Spu7KkKfO4Z
JUp3gLraJUAnTpmdZrCAzg==
-----END PRIVATE KEY-----
";

        public static string DecryptBase64(string base64)
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(PrivateKeyPem);
            var plain = rsa.Decrypt(Convert.FromBase64String(base64), RSAEncryptionPadding.OaepSHA256);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
