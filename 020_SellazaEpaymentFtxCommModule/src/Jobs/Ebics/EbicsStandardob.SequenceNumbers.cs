/*
 * Keeps per-type sequence-number sessions on the loaded contract in step with the numbers
 * received, saving each change through FtxIntraService. CheckSequenceNumber finds the session
 * whose Type matches the current batch log item and compares the received number with the expected
 * one. On a mismatch it returns an error text; otherwise it falls through to ResetSession, which
 * records the number as sent and then repairs or creates the session. Numbers run up to 99999 and
 * wrap.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
	public partial class EbicsStandardob: JobBase
	{
		/// <summary>
		/// Updates the first session of the batch's type, or adds one if none exists, so that its
		/// sent number equals lastSeqNumber.
		/// </summary>
		private async Task ResetSession(int lastSeqNumber)
		{
			foreach (SessionDTO session in this._contract.Contract.Sessions)
			{
				if (session.Type == this.BatchLogItemDto.Type)
				{
					session.SentSequenceNumber = lastSeqNumber;
					if (session.ExpectedSequenceNumber == 0)
						session.ExpectedSequenceNumber = lastSeqNumber + 1;

					if (session.ExpectedSequenceNumber < session.SentSequenceNumber)
					{
						// An expected number below the sent one is reset to sent + 1, except when
						// expected is under 99000 and sent is above it, which is kept as a wrap:
						// expected 5 with sent 99998 stays 5, while expected 10 with sent 50
						// becomes 51.
						if (session.ExpectedSequenceNumber >= 99000 || session.SentSequenceNumber <= 99000)
							session.ExpectedSequenceNumber = lastSeqNumber + 1;
					}
					// Wraps past the top: 100000 % 99999 gives 1.
					if (session.ExpectedSequenceNumber > 99999)
						session.ExpectedSequenceNumber = session.ExpectedSequenceNumber % 99999;

					await this.FtxIntraService.SaveSession(this._contract.Contract.Id, session);
					return;
				}
			}
			// A new session starts inactive and not allowed. A sent number of 99999 gives an
			// expected 1, otherwise the expected number is sent + 1.
			SessionDTO session_1 = new SessionDTO()
			{
				Type = this.BatchLogItemDto.Type,
				Name = this.BatchLogItemDto.Type.ToString(),
				IsAllowed = false,
				IsActive = false,
				SequenceNumber = 0,
				SequenceErrorAt = null,
				ExpectedSequenceNumber = lastSeqNumber == 99999 ? 1 : lastSeqNumber + 1,
				SentSequenceNumber = lastSeqNumber
			};
			this._contract.Contract.Sessions.Add(session_1);
			await this.FtxIntraService.SaveSession(this._contract.Contract.Id, session_1);
		}

		/// <summary>
		/// Returns an empty string when the number is accepted and the error text otherwise; with
		/// acceptAnySeq set, any number is taken without an error.
		/// </summary>
		private async Task<string> CheckSequenceNumber(int receivedSeqNumber, bool acceptAnySeq = false)
		{
			string str = string.Empty;
			foreach (SessionDTO session in this._contract.Contract.Sessions)
			{
				if (session.Type == this.BatchLogItemDto.Type)
				{
					if (session.ExpectedSequenceNumber == 0)
						session.ExpectedSequenceNumber = receivedSeqNumber;

					if (session.ExpectedSequenceNumber == receivedSeqNumber)
						session.SequenceErrorAt = null;
					else if (acceptAnySeq)
					{
						session.SentSequenceNumber = receivedSeqNumber;
						session.SequenceErrorAt = null;
					}
					else
					{
						// A mismatch is reported for five days from its first occurrence, and each
						// report still advances expected by one.
						if (!session.SequenceErrorAt.HasValue)
							session.SequenceErrorAt = DateTime.Now;

						if (DateTime.Now - session.SequenceErrorAt.Value < TimeSpan.FromDays(5.0))
						{
							str = string.Format("Unexpected or invalid UBS sequence number received. Received: {0}; exprected: {1}; error encountered for the first time: {2}",
								receivedSeqNumber.ToString("00000"),
								session.ExpectedSequenceNumber.ToString("00000"),
								session.SequenceErrorAt.Value.ToString("dd.MM.yyyy HH.mm.ss"));
							session.SentSequenceNumber = receivedSeqNumber;
							session.ExpectedSequenceNumber = session.ExpectedSequenceNumber + 1;
							await this.FtxIntraService.SaveSession(this._contract.Contract.Id, session);
							return str;
						}
						// After five days the error mark is cleared, and the mismatched number
						// falls through to ResetSession like an accepted one.
						session.SequenceErrorAt = null;
					}
				}
			}
			await this.ResetSession(receivedSeqNumber);
			return str;
		}
	}
}
