/*
 * Runs the challenge step of this login variant. It shows a dialog with the challenge from the
 * previous login result, reads back the code the user typed, and submits it through the inherited
 * ProcessChallenge to the previous result's next-step link. Execute drives the flow.
 * GetChallengeUserInput builds the dialog through GetMetaXchange4ChallengeDialog and
 * GetPageItems4ChallengeDialog, awaits the dialog manager, and maps the outcome to a continue,
 * terminate or fatal status. The shared property-name constant ties the input field that is built
 * to the value that is read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;

using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.CalcLogin
{
   public class SendChallengeStepCalc : Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin.SendChallengeStep
   {
                                               
      /// <summary>
      /// _CHALLENGE_RESPONSE_PROP_TYPE is set on the input field in GetPageItems4ChallengeDialog
      /// and searched for again in GetDialogResponse4Challenge. Both uses must stay equal or the
      /// typed code is not found.
      /// </summary>
      const string _CHALLENGE_RESPONSE_PROP_TYPE  = "challengeResponse";                                                           
      const string _CHALLENGE_PROP_TYPE           = "challenge";

      /// <summary>
      /// Property name of the group holding the three instruction lines.
      /// </summary>
      const string _GROUP1_PROP_TYPE              = "groupData1";
                                               
      
      public SendChallengeStepCalc(DialogManager dialogManager, 
                                     IFtxLogManager ftxLogger, LogType logType,
                                     EvvizaNetContractDTO evvizaNetContractDto, 
                                     string languageCode, string application, string version,
                                     EvvizaParams sellazaParams, IHelperManager specificPlatform)
                         : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams, specificPlatform)
      {
      }      

      
      /// <summary>
      ///   Executes the step for send challenge.
      /// </summary>
      /// <param name="info">Transition info (for continuation/branching)</param>
      /// <param name="evvizaContract">EVVIZA-net contract</param>
      /// <returns>Result of login</returns>
      public override async Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract, BatchLogDTO batchLogDto,
                                                            BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult)
      {          
         // Starts empty. On the cancel and failure paths it is passed to the base helpers together
         // with the messages, and only the continue path replaces it with ProcessChallenge's
         // result.
         EvvizaLoginResult loginResult      = new EvvizaLoginResult();
         
         ChallengeUserInput response4Challenge = await GetChallengeUserInput(batchLogDto, lastLoginResult.ChallengeId, evvizaContract.Contract.Number);
         // IspTerminate comes from a Cancel press or a missing button choice. Any status other
         // than IspContinue, such as IspFatalError for a null dialog result, takes the failure
         // branch.
         if (response4Challenge.ExeResult.Status == ExeStatus.IspTerminate)
         {
            await dialogCanceled(loginResult, "Session cancelled by the user!", "Session cancelled by the user");
         }
         else if (response4Challenge.ExeResult.Status != ExeStatus.IspContinue)
         {
            await dialogFailed(loginResult, "Fatal error in SendChallengeCalcStep.Execute: Message = \"E-Code is not available! UI dialog failed!",
                                           "E-Code is not available! UI dialog failed!");
         }
         else
         {
            // The user's code is sent to the link stored by the previous step, and the challenge
            // itself is not sent again.
            loginResult = await ProcessChallenge(lastLoginResult.NextStepLink, response4Challenge.ResponseCode);
         }

         return loginResult;
      }



      /// <summary>
      /// Every exit returns a new object with Status, ResultCode and ResultDescription set, and
      /// ResponseCode is set only on the continue path.
      /// </summary>
      private async Task<ChallengeUserInput> GetChallengeUserInput(BatchLogDTO batchLogDto, string challenge, string contractNumber)
      {
         ChallengeUserInput res = new ChallengeUserInput();
         res.ExeResult = new ExeResult();
                  
         MetaXchangeDTO   mx = GetMetaXchange4ChallengeDialog(challenge, contractNumber);
         // The cast on null only gives the argument a static type for binding the call.
         MetaXchangeDTO   mxDialogResult = await _dialogManager.GetUserInputByFtxIntraTask(mx, batchLogDto, (EvvizaNetDialogManager)null);
      
         if (mxDialogResult == null)
         {
            res.ExeResult.Status                      = ExeStatus.IspFatalError;
            res.ExeResult.Result.ResultCode           = 99;
            res.ExeResult.Result.ResultDescription    = "Dialog returned NULL";

            return res;
         }
         // A missing button choice is treated like pressing Cancel, so leaving the dialog without
         // choosing ends the session instead of submitting an empty code.
         if ((mxDialogResult.Buttons.Data == null) || (mxDialogResult.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY))
         {
            res.ExeResult.Status                      = ExeStatus.IspTerminate;
            res.ExeResult.Result.ResultCode           = 99;
            res.ExeResult.Result.ResultDescription    = "172*Session cancelled by the user.";

            return res;
         }
         else
         {
            // If the response field is not found in the returned items, the empty string stays and
            // the result is still reported as IspContinue.
            string responseCode  = string.Empty;
            // Get Response (message)
            GetDialogResponse4Challenge(mxDialogResult, out responseCode);
            
            res.ExeResult.Status                      = ExeStatus.IspContinue;
            res.ExeResult.Result.ResultCode           = 0;
            res.ExeResult.Result.ResultDescription    = "Challange received from dialog.";
            res.ResponseCode                          = responseCode;
         }

         return res;
      }

      



      #region Challenge dialog (and building  MetaXchange)
      

      /// <summary>
      /// Builds a dialog with a Cancel and an OK button. Cancel is also set as the dialog's cancel
      /// action and OK as its default, and the Cancel key is what GetChallengeUserInput compares
      /// against to detect cancellation.
      /// </summary>
      protected static MetaXchangeDTO GetMetaXchange4ChallengeDialog(string challenge, string contractNumber)
      {
         MetaXchangeDTO     mx    = new MetaXchangeDTO();
         
         mx.MetaPage             = new MetaDataPageDTO();
         mx.MetaPage.PageName    = StringResource.EVVIZA_LoginWithECodeDialogText;
         mx.MetaPage.Title       = StringResource.EVVIZA_LoginWithECodeDialogText;
         
         mx.Buttons              = new MetaDataButtonsDTO();
         mx.Buttons.Items        = new List<MetaDataChoiceDTO.Item>();
         mx.Buttons.UseRadioButtons = false;

         var cancelBtn           = new MetaDataChoiceDTO.Item();
         cancelBtn.Key           = MetaXchangeConverter.BUTTON_CANCEL_KEY;
         cancelBtn.Name          = StringResource.CancelDialogText;
         mx.Buttons.Items.Add(cancelBtn);
         mx.Buttons.Cancel       = cancelBtn;
                                       
         var okBtn               = new MetaDataChoiceDTO.Item();
         okBtn.Key               = MetaXchangeConverter.BUTTON_OK_KEY;
         okBtn.Name              = "OK";
         mx.Buttons.Items.Add(okBtn);
         mx.Buttons.Default      = okBtn;


         mx.MetaPage.Items       = GetPageItems4ChallengeDialog(challenge, contractNumber);
         
         return mx;
      }
      /// <summary>
      /// Item order is display order: intro label, read-only challenge line, required input field,
      /// instruction group, then the general info group for the contract.
      /// </summary>
      private static List<MetaDataBaseDTO> GetPageItems4ChallengeDialog(string challenge, string contractNumber)                             
      {
         var items = new List<MetaDataBaseDTO>()
         {
             new MetaDataBaseDTO()
             {
                 Label = StringResource.EVVIZA_ChallengeInfoLabel
             }
         };

         string challengeFormatted; 
          
         // A space is inserted after the fourth character, e.g. 12345678 becomes 1234 5678 and
         // 12345 becomes 1234 5; four characters or fewer are shown unchanged.
         if (challenge.Length > 4)  challengeFormatted = challenge.Insert(4, " ");
         else challengeFormatted = challenge;

         // The challenge appears only inside the label; no value is set on this item for reading
         // back.
         items.Add(new MetaDataBaseDTO()
                   {
                      PropertyName   = _CHALLENGE_PROP_TYPE,
                      Label          = StringResource.ChallengeLabel + ": " + challengeFormatted,
                      IsReadOnly     = true
                   });
         // IsOptional false marks the code as required input.
         items.Add(new MetaDataStringDTO()
                   {
                      PropertyName   = _CHALLENGE_RESPONSE_PROP_TYPE,
                      Label          = StringResource.EVVIZA_ECodeLabel,
                      IsReadOnly     = false,
                      IsOptional     = false
                   });


         MetaDataGroupDTO group1 =  new MetaDataGroupDTO()
                                    {
                                       Items          = new List<MetaDataBaseDTO>(),
                                       PropertyName   = _GROUP1_PROP_TYPE,
                                       Label          = StringResource.EVVIZA_ValidationProcedureLabel
                                    };
         group1.Items.Add(new MetaDataBaseDTO()
                          {     
                             Label = StringResource.EVVIZA_ECode1stInstruction1
                          });
         group1.Items.Add(new MetaDataBaseDTO()
                          {     
                             Label = StringResource.EVVIZA_ECode1stInstruction2
                          });
         group1.Items.Add(new MetaDataBaseDTO()
                          {     
                             Label = StringResource.EVVIZA_ECode1stInstruction3
                          });

         items.Add(group1);
         
         // Appends the contract information group supplied by EvvizaNetDialogManager for the given
         // contract number.
         MetaDataGroupDTO groupFTX = EvvizaNetDialogManager.GetGeneralInfoGroup(contractNumber);
         items.Add(groupFTX);
         


         return items;
      }
      
      /// <summary>
      /// Reads the typed code from the returned page items by property name. When no string item
      /// with that name is found, the out value stays empty.
      /// </summary>
      private void GetDialogResponse4Challenge(MetaXchangeDTO mx, out string challenge)
      {
         // Assigned first so the out parameter holds a value on every path.
         challenge   = string.Empty;

         MetaDataStringDTO codeProp = MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, _CHALLENGE_RESPONSE_PROP_TYPE);
         if (codeProp != null)
         {
            challenge  = codeProp.Data;
         }
      }


      #endregion     
   }
}
