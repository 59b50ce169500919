using System;
using System.Linq;
using System.Net;
using System.Text;

using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.session;
using Xunit;

namespace Tests
{
    public class FrameFormatTests
    {
        const string Client = "11111111-1111-1111-1111-111111111111";
        const string Target = "22222222-2222-2222-2222-222222222222";

        [Fact]
        public void AFrameIsMethodSequenceAndLengthThenThePaddedUuidThenTheData()
        {
            Session session = new Session(null, Client, Target);
            TunnelData frame = new TunnelDataUtil().createSendTunnelData(new sbyte[] { 7, 8, -1, 10 }, 3, session);
            frame.Sequence = 258;
            byte[] bytes = frame.getBytes();

            Assert.Equal(132 + 3, bytes.Length);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 1, 2, 0, 0, 0, 3 }, bytes.Take(12).ToArray());
            Assert.Equal(session.SessionUUID, Encoding.GetEncoding("ISO-8859-1").GetString(bytes, 12, session.SessionUUID.Length));
            Assert.All(bytes.Skip(12 + session.SessionUUID.Length).Take(120 - session.SessionUUID.Length), b => Assert.Equal(0, b));
            Assert.Equal(new byte[] { 7, 8, 255 }, bytes.Skip(132).ToArray());
        }

        [Fact]
        public void AnAnswerCarriesZeroOrMoreFramesBackToBack()
        {
            TunnelDataUtil util = new TunnelDataUtil();
            TunnelData noop = util.createNOOPTunnelData(TunnelData.GenerateCompleteSessionUUID(Client, Target));
            TunnelData send = util.createSendTunnelData(new sbyte[] { -1, 2 }, 2, new Session("a:b:c"));
            HttpResponseWrapper answer = new HttpResponseWrapper(HttpStatusCode.OK, noop.getBytes().Concat(send.getBytes()).ToArray());

            Assert.Equal(2, answer.TunnelDataList.Count);
            Assert.Equal(TunnelData.NOOP, answer.FirstTunnelData.Method);
            Assert.Equal(Client + ":" + Target, answer.FirstTunnelData.CompleteSessionUUID);
            TunnelData read = (TunnelData)answer.TunnelDataList[1];
            Assert.Equal("a:b:c", read.CompleteSessionUUID);
            Assert.Equal(new sbyte[] { -1, 2 }, read.Buffer);
            Assert.Null(new HttpResponseWrapper(HttpStatusCode.OK, new byte[0]).FirstTunnelData);
        }

        [Fact]
        public void TheSessionsOwnPartStartsAtIndex74()
        {
            Session session = new Session(null, Client, Target);
            TunnelData open = new TunnelDataUtil().createOpenTunnelData(session);

            Assert.Equal(TunnelData.OPEN, open.Method);
            Assert.StartsWith(Client + ":" + Target + ":", open.CompleteSessionUUID);
            Assert.Equal(session.SessionUUID.Substring(74), open.SessionUUID);
            Guid.Parse(open.SessionUUID);
        }
    }
}
