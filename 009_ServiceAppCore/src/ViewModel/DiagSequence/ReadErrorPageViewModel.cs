/*
 * Reads diagnostic trouble codes from the appliance and lists them with localized descriptions.
 * The constructor starts LoadErrorList_From_Appliance without awaiting it. That method finds the
 * DTC entry whose test name equals Constants.ReadErrorCodeText and builds a request and an
 * expected-response definition from it. It sends the request through
 * AppFactory.DiagObj.SendReqAndGetRespAsync, slices the payload into fixed-width hex codes, and
 * maps each code through DTCTable and GetLanguageText. Whatever the outcome, it shows the close
 * button and either the list or the no-data layout, then hides the loader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ServiceApp.Core.Common;
using ServiceApp.Core.Controller;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
	public class ReadErrorPageViewModel : DiagSequenceViewModelBase
	{
		/// <summary>
		/// The DTC definitions taken from AppState.VSITestSteps.TestData; both the request and the
		/// response helpers search this array.
		/// </summary>
		private DTC[] _dtcList;

		public ReadErrorPageViewModel(int modelDiagId)
		{
			// The close button stays hidden until loading finishes.
			IsCloseButtonVisible = false;
			ErrorList = new ObservableCollection<ReadErrorDetail>();
			// This is an async void call, so the constructor continues to PopulateHeader as soon
			// as the loader call first awaits.
			LoadErrorList_From_Appliance(modelDiagId);
			PopulateHeader();
		}
		/// <summary>
		/// Gets or sets the error list.
		/// </summary>
		/// <value>The error list.</value>
		public ObservableCollection<ReadErrorDetail> ErrorList
		{
			get { return GetValue<ObservableCollection<ReadErrorDetail>>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Gets the empty info.
		/// </summary>
		/// <value>The empty info.</value>
		public string emptyInfo
		{
			get { return LocalizationResource.NoData; }
		}
		/// <summary>
		/// Gets or sets the is list view visibility.
		/// </summary>
		/// <value>The is list view visibility.</value>
		public bool IsListViewVisibility
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Gets or sets the no data visibility.
		/// </summary>
		/// <value>The no data visibility.</value>
		public bool noDataLayoutVisibility
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Gets the close button text.
		/// </summary>
		/// <value>The close button text.</value>
		public string CloseButtonText
		{
			get { return LocalizationResource.CloseButtonText; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether this instance is close button visible.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is close button visible; otherwise, <c>false</c>.
		/// </value>
		public bool IsCloseButtonVisible
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Gets the read error header text.
		/// </summary>
		public string ReadErrorHeaderText
		{
			// The header gets the model name as a prefix only when AppState.AppIdent is set.
			get { return (AppState.AppIdent == null ? LocalizationResource.ReadErrorHeaderText : AppState.AppIdent.ModelName + " / " + LocalizationResource.ReadErrorHeaderText); }
		}
		/// <summary>
		/// Gets or sets the title value.
		/// </summary>
		public TitleViewModel TitleValue
		{
			get { return GetValue<TitleViewModel>(); }
			set { SetValue(value); }
		}
		/// <summary>
		/// Gets the close button click.
		/// </summary>
		public ICommand CloseButtonClick
		{
			get { return new Command(async () => { await Close(); }); }
		}
		/// <summary>
		/// On close navigate to menu.
		/// </summary>
		private async Task Close()
		{
			if (!EventDebouncer.ShouldBounce("ReadErrorClose"))
			{
				return;
			}
			await AppFactory.Resolve<INavigationService>().RemoveCurrentPage();
		}

		private async void LoadErrorList_From_Appliance(int modelDiagId)
		{
			await AppFactory.Resolve<IPopupService>().ShowLoader(Constants.LoaderDiagColor);
			// Without test data the load is skipped and the page goes straight to the no-data
			// layout.
			if (AppState.VSITestSteps != null
				&& AppState.VSITestSteps.TestData != null)
			{

				try
				{
					_dtcList = AppState.VSITestSteps.TestData.DTC;

					ServiceLibRequestData reqJson = GetJsonReadErrorRequest();
					VSIResponse jsonStaticResponse = GetJsonReadErrorResponse();
					// API and OPCode are parsed as hex text, so "1A" becomes 26; empty text
					// becomes 0.
					ServiceLibResponseData serRes = new ServiceLibResponseData { Api = string.IsNullOrEmpty(jsonStaticResponse.API) ? (byte)0 : Convert.ToByte(jsonStaticResponse.API, 16), OpCode = string.IsNullOrEmpty(jsonStaticResponse.OPCode) ? (byte)0 : Convert.ToByte(jsonStaticResponse.OPCode, 16) };
					var responseByteArr = await AppFactory.DiagObj.SendReqAndGetRespAsync(reqJson, serRes, "FBK");
					// Decoding needs a response payload and both ByteLength and BytePosition;
					// these two are parsed as decimal numbers.
					if (responseByteArr != null &&
						!string.IsNullOrEmpty(jsonStaticResponse.ByteLength) &&
						!string.IsNullOrEmpty(jsonStaticResponse.BytePosition) &&
						responseByteArr.PayLoads != null)
					{
						var errCode = GetResponseErrorCodelist(responseByteArr.PayLoads,
							Convert.ToInt32(jsonStaticResponse.ByteLength),
							Convert.ToInt32(jsonStaticResponse.BytePosition));
						if (errCode != null)
						{
							foreach (var err in errCode)
							{
								ReadErrorDetail readErrorDetail = new ReadErrorDetail();
								readErrorDetail.ErrorCode = err;
								var langText = DTCCode2JsonText(err);
								// When the resolved text comes back from GetLanguageText
								// unchanged, NoData is shown instead. For example, code "0102"
								// with no DTCTable entry and no translation shows NoData.
								readErrorDetail.ErrorDesc = DiagSequenceController.GetLanguageText(langText)
								== langText ? LocalizationResource.NoData : DiagSequenceController.GetLanguageText(langText);

								ErrorList.Add(readErrorDetail);
							}
						}
					}
				}
				catch (Exception e)
				{
					// Entries added before the exception remain in ErrorList.
					AppFactory.Resolve<ILoggerService>().LogError("ReadErrorPageViewModel::LoadErrorList_From_Appliance(),  Exception : ", e);
				}

			}

			// Runs after both success and failure, so the user can always leave the page.
			IsCloseButtonVisible = true;
			if (ErrorList.Count > 0)
			{
				IsListViewVisibility = true;
				noDataLayoutVisibility = false;
			}
			else
			{
				IsListViewVisibility = false;
				noDataLayoutVisibility = true;
			}
			await AppFactory.Resolve<IPopupService>().HideLoader();
		}

		private ServiceLibRequestData GetJsonReadErrorRequest()
		{
			ServiceLibRequestData serReq = new ServiceLibRequestData();

			if (_dtcList != null)
			{
				// Only the first entry whose test name matches is used; with no match the request
				// keeps its default values.
				var vsiRequest = _dtcList.Where(x => x.DtcDetails.TestName == Constants.ReadErrorCodeText).Select(x => x.Request).ToList();
				if (vsiRequest != null && vsiRequest.Count > 0)
				{
					// Node, API and OPCode are parsed from hex text; empty values become 0.
					serReq.Node = string.IsNullOrEmpty(vsiRequest[0].Node) ? (byte)0 : Convert.ToByte(vsiRequest[0].Node, 16);
					serReq.Api = string.IsNullOrEmpty(vsiRequest[0].API) ? (byte)0 : Convert.ToByte(vsiRequest[0].API, 16);
					serReq.OpCode = string.IsNullOrEmpty(vsiRequest[0].OPCode) ? (byte)0 : Convert.ToByte(vsiRequest[0].OPCode, 16);
					serReq.PayLoads = DiagUtil.GetBytes(vsiRequest[0].Bytes);
				}
			}
			return serReq;
		}

		private VSIResponse GetJsonReadErrorResponse()
		{
			VSIResponse serRes = new VSIResponse();

			if (_dtcList != null)
			{
				var vsiResponse = _dtcList.Where(x => x.DtcDetails.TestName == Constants.ReadErrorCodeText).Select(x => x.Response).ToList();
				if (vsiResponse != null && vsiResponse.Count > 0)
				{
					// Only the first matching response definition is used; with none, a new
					// VSIResponse is returned.
					serRes = vsiResponse[0];

				}
			}
			return serRes;
		}

		private List<string> GetResponseErrorCodelist(byte[] responsedata, int byteLength, int bytePosition)
		{
			// The payload must be longer than bytePosition, so position 5 needs at least 6 bytes;
			// otherwise null is returned and no codes are added.
			if (responsedata != null && responsedata.Count() > bytePosition)
			{

				return ParseResponseData(bytePosition, byteLength, responsedata);
			}
			else
			{
				return null;
			}
		}

		private List<string> ParseResponseData(int bytePosition, int byteLength, byte[] resArray)
		{
			// bytePosition counts from 1; both 0 and 1 start at the first byte, and 3 skips two
			// bytes.
			var bytePos = (bytePosition > 0) ? bytePosition - 1 : bytePosition;
			var resHexArr = ConvertByte2StringArray(resArray);
			var bytes = resHexArr.Skip(bytePos).Take(resHexArr.Count() - bytePos).ToArray();

			int cnt = 0;
			// The counter numbers the bytes 0, 1, 2 and so on as the grouping below enumerates
			// them.
			var indexedBytes = bytes.Select(e => new { arrCount = cnt++, s = e });

			// Bytes are grouped by index divided by byteLength. With length 2, the bytes 01 02 03
			// 04 05 give "0102", "0304" and "05"; the last code can be shorter. A byteLength of 0
			// throws here, and the caller's catch handles it.
			var bytesGruoup = indexedBytes.GroupBy(e => e.arrCount / byteLength, e => e.s);
			var bytesArr = bytesGruoup.Select(g => g.ToArray()).ToArray();

			var DTCcodelist = new List<string>();
			foreach (var hexs in bytesArr)
			{
				var codes = string.Join("", hexs.Select(p => p.ToString()).ToArray());
				DTCcodelist.Add(codes);
			}
			return DTCcodelist;
		}

		private string[] ConvertByte2StringArray(byte[] inputArr)
		{
			var resHexArr = new List<string>();
			foreach (byte b in inputArr)
			{
				// Each byte becomes two uppercase hex digits, so 10 becomes "0A"; DTCTable codes
				// must use the same form to match.
				string s = b.ToString("X2");
				resHexArr.Add(s);
			}
			return resHexArr.ToArray();
		}

		private string DTCCode2JsonText(string dtcCode)
		{
			// Codes are compared exactly against DTCTable. The code itself is returned when the
			// table is missing or has no matching entry.
			if (!string.IsNullOrEmpty(dtcCode) && AppState.VSITestSteps.TestData.DTCTable != null)
			{
				var dtc = AppState.VSITestSteps.TestData.DTCTable.Where(x => x.DTCCode == dtcCode)
					.FirstOrDefault();
				if (dtc != null)
				{
					return dtc.DTCText;
				}
			}
			return dtcCode;
		}

		/// <summary>
		/// Poplates the header.
		/// </summary>
		private void PopulateHeader()
		{
			// Builds the title from the model name (empty without AppIdent) followed by the
			// localized read-error heading.
			TitleValue = new TitleViewModel
			{
				OfLabelText = string.Empty,
				ModelNumber = AppState.AppIdent == null ? "" : AppState.AppIdent.ModelName,
				FunctionName = "/  " + LocalizationResource.ReadErrorHeaderText
			};
		}
	}
}
