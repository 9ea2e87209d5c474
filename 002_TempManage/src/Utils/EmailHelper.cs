using System;
using System.Collections.Generic;
using System.Text;

namespace TempManage.Utils
{
    public class EmailHelper
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="subject">主题</param>
        /// <param name="contents">内容</param>
        /// <param name="filesUrl">需要发送的附件</param>
        /// <param name="fromEmail">源邮箱地址</param>
        /// <param name="fromPassword">源邮箱地址密码</param>
        /// <param name="smtp">SMTP地址</param>
        /// <param name="port">端口</param>
        /// <param name="ssl">是否使用SSL </param>
        /// <param name="toEmail">收件人邮箱地址，多个用;分割</param>
        /// <param name="errMsg">发送失败的邮箱地址</param>
        /// <returns>返回发送成功的邮箱数</returns>
        public static int ToSendEmail(string subject, string contents, List<string> filesUrl
            , string fromEmail, string fromPassword, string smtp, int port, bool ssl, string toEmail,out string errMsg)
        {
            // errMsg collects one "address:message" entry per failed recipient, appended with no
            // separator, so it stays empty only if every send succeeded.
            errMsg = "";
            int SuccessNumber = 0;
            // Each address separated by ';' gets its own message and send, so one bad address does
            // not stop the rest, and the return value counts them one by one. Empty entries, as
            // after a trailing ';', are skipped.
            string[] recipients = toEmail.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < recipients.Length; i++)
            {
                // The SSL path uses System.Web.Mail and passes its settings as CDO configuration
                // fields. The plain path uses System.Net.Mail with SSL switched off.
                if (ssl)
                {
                    System.Web.Mail.MailMessage mailc = new System.Web.Mail.MailMessage();
                    mailc.Subject = subject;//邮件标题
                    mailc.BodyFormat = System.Web.Mail.MailFormat.Html;//邮件体格式为HTML
                    mailc.Body = contents;//邮件内容
                    mailc.BodyEncoding = System.Text.Encoding.UTF8; //邮件内容编码
                    mailc.Priority = System.Web.Mail.MailPriority.Normal;//邮件优先级              
                    mailc.From = fromEmail;//邮件发送者
                    mailc.To = recipients[i];//收件者 
                    if (filesUrl != null)
                    {
                        foreach (string file in filesUrl)
                            mailc.Attachments.Add(new System.Web.Mail.MailAttachment(file, System.Web.Mail.MailEncoding.Base64));//添加附件
                    }

                    // A value of "1" asks for basic authentication using the sender address and
                    // password given in the next two fields.
                    mailc.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1"); //发送身份验证方式为基本身份验证
                    mailc.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", fromEmail);//Stmp服务器身份验证的登录名(邮件地址)
                    mailc.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", fromPassword);//Stmp服务器身份验证的密码                 
                    // A port of -1 means the caller gave none, as in Setting. SSL falls back to 465
                    // here, and the plain path falls back to 25.
                    if (port == -1) port = 465;
                    mailc.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", port);//Stmp服务器的端口
                    mailc.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", true);
                    // SmtpServer is a static setting, so it is assigned again before every send on
                    // this path.
                    System.Web.Mail.SmtpMail.SmtpServer = smtp;//邮件服务器SMTP
                    try
                    {
                        // Any exception from the send is caught here, so a failure only adds to
                        // errMsg and the loop goes on to the next recipient.
                        System.Web.Mail.SmtpMail.Send(mailc);
                        SuccessNumber++;
                    }
                    catch (Exception e)
                    {
                        errMsg = errMsg + recipients[i] + ":" + e.Message;
                    }
                }
                else
                {
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                    client.Host = smtp;
                    client.EnableSsl = false;
                    // This assignment changes the parameter, so after the first pass port is no
                    // longer -1 for later recipients. Both default ports are fixed values, so this
                    // makes no difference.
                    if (port==-1)port=25;
                    client.Port = port;
                    client.Credentials = new System.Net.NetworkCredential(fromEmail,fromPassword);

                    //指定电子邮件发送方式
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                    //超时时间
                    client.Timeout = 30000;

                    System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(
                      fromEmail, recipients[i]);//创建一MailMessage对象
                    message.Subject = subject;//邮件标题
                    message.Body = contents;
                    message.BodyEncoding = System.Text.Encoding.UTF8;
                    message.IsBodyHtml = true;
                    message.Priority = System.Net.Mail.MailPriority.High;
                    if (filesUrl!=null)
                    {
                        foreach (string file in filesUrl)
                            message.Attachments.Add(new System.Net.Mail.Attachment(file));/* 构造一个附件对象 */
                    }
                    try
                    {
                        client.Send(message);
                        SuccessNumber++;
                    }
                    catch(Exception e)
                    {
                        errMsg = errMsg+recipients[i]+":"+e.Message;
                    }
                    finally
                    {
                        // Releases the attachment files and the connection.
                        message.Attachments.Dispose();
                        message.Dispose();
                        client.Dispose();
                    }
                }

            }

            //发送成功的数量
            return SuccessNumber;
        }
    }
}
