// Stands in for the Flux engine's stroke text (E2Text): text as single-line strokes in the Hershey simplex font.
// The Hershey Fonts were originally created by Dr. A. V. Hershey while working at the U. S. National Bureau of Standards.
// The format of the Font data in this distribution was originally created by James Hurt, Cognition, Inc., 900 Technology Park Drive, Billerica, MA 01821.
using System;
using System.Collections.Generic;
using Flux.API;

namespace Flux
{
	public class E2Text
	{
		// glyphs of ' ' to '~': left and right edge, then the pen path; " R" lifts the pen; each letter a coordinate offset by 'R', y down, capitals from -12 to the baseline at 9
		static readonly string[] sSimplex = {
			@"JZ",
			@"MWRFRT RRYQZR[SZRY",
			@"JZNFNM RVFVM",
			@"H]SBLb RYBRb RLOZO RKUYU",
			@"H\PBP_ RTBT_ RYIWGTFPFMGKIKKLMMNOOUQWRXSYUYXWZT[P[MZKX",
			@"F^[FI[ RNFPHPJOLMMKMIKIIJGLFNFPGSHVHYG[F RWTUUTWTYV[X[ZZ[X[VYTWT",
			@"E_\O\N[MZMYNXPVUTXRZP[L[JZIYHWHUISJRQNRMSKSIRGPFNGMIMKNNPQUXWZY[[[\Z\Y",
			@"MWRHQGRFSGSIRKQL",
			@"KYVBTDRGPKOPOTPYR]T`Vb",
			@"KYNBPDRGTKUPUTTYR]P`Nb",
			@"JZRFRR RMIWO RWIMO",
			@"E_RIR[ RIR[R",
			@"MWSZR[QZRYSZS\R^Q_",
			@"E_IR[R",
			@"MWRYQZR[SZRY",
			@"G][BIb",
			@"H\QFNGLJKOKRLWNZQ[S[VZXWYRYOXJVGSFQF",
			@"H\NJPISFS[",
			@"H\LKLJMHNGPFTFVGWHXJXLWNUQK[Y[",
			@"H\MFXFRNUNWOXPYSYUXXVZS[P[MZLYKW",
			@"H\UFKTZT RUFU[",
			@"H\WFMFLOMNPMSMVNXPYSYUXXVZS[P[MZLYKW",
			@"H\XIWGTFRFOGMJLOLTMXOZR[S[VZXXYUYTXQVOSNRNOOMQLT",
			@"H\YFO[ RKFYF",
			@"H\PFMGLILKMMONSOVPXRYTYWXYWZT[P[MZLYKWKTLRNPQOUNWMXKXIWGTFPF",
			@"H\XMWPURRSQSNRLPKMKLLINGQFRFUGWIXMXRWWUZR[P[MZLX",
			@"MWRMQNROSNRM RRYQZR[SZRY",
			@"MWRMQNROSNRM RSZR[QZRYSZS\R^Q_",
			@"F^ZIJRZ[",
			@"E_IO[O RIU[U",
			@"F^JIZRJ[",
			@"I[LKLJMHNGPFTFVGWHXJXLWNVORQRT RRYQZR[SZRY",
			@"E`WNVLTKQKOLNMMPMSNUPVSVUUVS RQKOMNPNSOUPV RWKVSVUXVZV\T]Q]O\L[JYHWGTFQFNGLHJJILHOHRIUJWLYNZQ[T[WZYYZX RXKWSWUXV",
			@"I[RFJ[ RRFZ[ RMTWT",
			@"G\KFK[ RKFTFWGXHYJYLXNWOTP RKPTPWQXRYTYWXYWZT[K[",
			@"H]ZKYIWGUFQFOGMILKKNKSLVMXOZQ[U[WZYXZV",
			@"G\KFK[ RKFRFUGWIXKYNYSXVWXUZR[K[",
			@"H[LFL[ RLFYF RLPTP RL[Y[",
			@"HZLFL[ RLFYF RLPTP",
			@"H]ZKYIWGUFQFOGMILKKNKSLVMXOZQ[U[WZYXZVZS RUSZS",
			@"G]KFK[ RYFY[ RKPYP",
			@"NVRFR[",
			@"JZVFVVUYTZR[P[NZMYLVLT",
			@"G\KFK[ RYFKT RPOY[",
			@"HYLFL[ RL[X[",
			@"F^JFJ[ RJFR[ RZFR[ RZFZ[",
			@"G]KFK[ RKFY[ RYFY[",
			@"G]PFNGLIKKJNJSKVLXNZP[T[VZXXYVZSZNYKXIVGTFPF",
			@"G\KFK[ RKFTFWGXHYJYMXOWPTQKQ",
			@"G]PFNGLIKKJNJSKVLXNZP[T[VZXXYVZSZNYKXIVGTFPF RSWY]",
			@"G\KFK[ RKFTFWGXHYJYLXNWOTPKP RRPY[",
			@"H\YIWGTFPFMGKIKKLMMNOOUQWRXSYUYXWZT[P[MZKX",
			@"JZRFR[ RKFYF",
			@"G]KFKULXNZQ[S[VZXXYUYF",
			@"I[JFR[ RZFR[",
			@"F^HFM[ RRFM[ RRFW[ R\FW[",
			@"H\KFY[ RYFK[",
			@"I[JFRPR[ RZFRP",
			@"H\YFK[ RKFYF RK[Y[",
			@"KYOBOb RPBPb ROBVB RObVb",
			@"KYKFY^",
			@"KYTBTb RUBUb RNBUB RNbUb",
			@"JZPLRITL RMORJWO RRJR[",
			@"JZJ]Z]",
			@"MWSFRGQIQKRLSKRJ",
			@"I\XMX[ RXPVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"H[LFL[ RLPNNPMSMUNWPXSXUWXUZS[P[NZLX",
			@"I[XPVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"I\XFX[ RXPVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"I[LSXSXQWOVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"MYWFUFSGRJR[ ROMVM",
			@"I\XMX]W`VaTbQbOa RXPVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"I\MFM[ RMQPNRMUMWNXQX[",
			@"NVQFRGSFREQF RRMR[",
			@"MWRFSGTFSERF RSMS^RaPbNb",
			@"IZMFM[ RWMMW RQSX[",
			@"NVRFR[",
			@"CaGMG[ RGQJNLMOMQNRQR[ RRQUNWMZM\N]Q][",
			@"I\MMM[ RMQPNRMUMWNXQX[",
			@"I\QMONMPLSLUMXOZQ[T[VZXXYUYSXPVNTMQM",
			@"H[LMLb RLPNNPMSMUNWPXSXUWXUZS[P[NZLX",
			@"I\XMXb RXPVNTMQMONMPLSLUMXOZQ[T[VZXX",
			@"KXOMO[ ROSPPRNTMWM",
			@"J[XPWNTMQMNNMPNRPSUTWUXWXXWZT[Q[NZMX",
			@"MYRFRWSZU[W[ ROMVM",
			@"I\MMMWNZP[S[UZXW RXMX[",
			@"JZLMR[ RXMR[",
			@"G]JMN[ RRMN[ RRMV[ RZMV[",
			@"J[MMX[ RXMM[",
			@"JZLMR[ RXMR[P_NaLbKb",
			@"J[XMM[ RMMXM RM[X[",
			@"KYTBRCQDPFPHQJRKSMSOQQ RRCQEQGRISJTLTNSPORSTTVTXSZR[Q]Q_Ra RQSSUSWRYQZP\P^Q`RaTb",
			@"NVRBRb",
			@"KYPBRCSDTFTHSJRKQMQOSQ RRCSESGRIQJPLPNQPURQTPVPXQZR[S]S_Ra RSSQUQWRYSZT\T^S`RaPb",
			@"F^IUISJPLONOPPTSVTXTZS[Q RISJQLPNPPQTTVUXUZT[Q[O",
		};

		readonly List<Pline> mPlines = new();

		// text of cap height height at pos (left end of the baseline), turned by angle (radians) about pos; every font is drawn in simplex
		public E2Text(string text, Point2 pos, double height, string font, double angle, bool b)
		{
			double s = height / 21, x = 0;
			var xfm = Matrix2.Rotation(Point2.Zero, angle) * Matrix2.Translation(pos.X, pos.Y);
			foreach (char c in text)
			{
				var g = c >= ' ' && c <= '~' ? sSimplex[c - ' '] : sSimplex['?' - ' '];
				int left = g[0] - 'R';
				Pline p = null;
				for (int i = 2; i + 1 < g.Length; i += 2)
				{
					if (g[i] == ' ' && g[i + 1] == 'R')
					{
						p = null;
						continue;
					}
					if (p == null)
						mPlines.Add(p = new Pline());
					p.Add(new Point2(x + (g[i] - 'R' - left) * s, (9 - (g[i + 1] - 'R')) * s) * xfm);
				}
				x += (g[1] - g[0]) * s;
			}
		}

		public IEnumerable<Pline> Plines => mPlines;
	}
}
