#pragma warning disable 168, 219
#pragma warning disable 162
#pragma warning disable 414

namespace Codice.Client.Selector {

using Antlr.Runtime;
using Antlr.Runtime.Tree;

using Codice;
using System.Collections;
using System.Text;
using CommonTree = Antlr.Runtime.Tree.CommonTree;
[System.CodeDom.Compiler.GeneratedCodeAttribute("ANTLR", "3.5.1")]
[System.CLSCompliant(false)]
public class SelectorTreeWalker : Antlr.Runtime.Tree.TreeParser {
	internal static readonly string[] tokenNames = new string[] {
		"<invalid>", "<EOR>", "<DOWN>", "<UP>", "BASELINE", "BR", "BRANCH", "BRANCHPERTASK", "CHANGESET", "CHECKOUT", "CO", "COMMENT", "CUTINHERITANCE", "DIGIT", "ID", "INT", "LABEL", "LB", "MOUNT", "NAME", "NL", "NORECURSIVE", "PATH", "REP", "REPOSITORY", "REVNO", "ROOT", "SH", "SHELVE", "SMARTBRANCH", "WS"
	};
	public const int EOF=-1;
	public const int BASELINE=4;
	public const int BR=5;
	public const int BRANCH=6;
	public const int BRANCHPERTASK=7;
	public const int CHANGESET=8;
	public const int CHECKOUT=9;
	public const int CO=10;
	public const int COMMENT=11;
	public const int CUTINHERITANCE=12;
	public const int DIGIT=13;
	public const int ID=14;
	public const int INT=15;
	public const int LABEL=16;
	public const int LB=17;
	public const int MOUNT=18;
	public const int NAME=19;
	public const int NL=20;
	public const int NORECURSIVE=21;
	public const int PATH=22;
	public const int REP=23;
	public const int REPOSITORY=24;
	public const int REVNO=25;
	public const int ROOT=26;
	public const int SH=27;
	public const int SHELVE=28;
	public const int SMARTBRANCH=29;
	public const int WS=30;

	#region filter

	private TokenStreamWithHiddenTokens mFilter;

	#endregion filter

	public SelectorTreeWalker(ITreeNodeStream input)
		: this(input, new RecognizerSharedState()) {
	}

	#region properties

	private StringBuilder mBuilder = new StringBuilder();

	private bool mbReplacingRepository = false;
	private bool mbReplacingBody = false;

	private Hashtable mReplacements = null;
	private string mCurrentRepository = null;

	#endregion properties

	public SelectorTreeWalker(ITreeNodeStream input, RecognizerSharedState state)
		: base(input, state) {
	}
		
	public override string[] TokenNames {
		get { return SelectorTreeWalker.tokenNames; }
	}

	public override string GrammarFileName {
		get { return "SelectorTreeWalker.g3"; }
	}
    
	public string GetText() {
	    return mBuilder.ToString();
	}

   #region functions

	public void SetFilter(TokenStreamWithHiddenTokens filter) {
	   mFilter = filter;
	}

	public void SetReplacements(Hashtable replacements) {
		mReplacements = replacements;
	}

	private bool HasReplacement(string repository) {
		return (mReplacements[repository] != null);
	}

	private string GetReplacement(string repository) {
		return mReplacements[repository] as string;
	}

	private void AppendHiddenTokensAfter(IToken token) {
		foreach(IToken aToken in mFilter.GetHiddenTokensAfter(token))
			mBuilder.Append(aToken.Text);
	}

   private void PrintSymbol(CommonTree aTree) {
      if (aTree == null)
			return;

		if (mbReplacingBody == false)
			mBuilder.Append(aTree.Text);

		AppendHiddenTokensAfter(aTree.Token);
	}

	private string RQ(string s) {
		return s.Replace("\"", string.Empty).Replace("'", string.Empty);
	}

	#endregion functions

	// $ANTLR start "selector"
	[GrammarRule("selector")]
	public void selector() {
		try {
			{
			 #region Init
			 
			// Emulation of EOF and HIDDEN tokens to FilterTokenStream
			AppendHiddenTokensAfter(null); 
			
			 #endregion 
			int cnt1=0;
			do {
				int alt1=2;
				int LA1_0 = input.LA(1);
				if ( ((LA1_0>=REP && LA1_0<=REPOSITORY)) ) {
					alt1=1;
				}

				if (alt1 == 1) {
					PushFollow(Follow._repositoryrule_in_selector87);
					repositoryrule();
					PopFollow();
				}
				else {
					if (cnt1 >= 1) break;
					EarlyExitException eee1 = new EarlyExitException( 1, input );
					throw eee1;
				}
				cnt1++;
			} while (true);

			Match(input,EOF,Follow._EOF_in_selector90);

			}

		}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "selector"


	// $ANTLR start "repositoryrule"
	[GrammarRule("repositoryrule")]
	private void repositoryrule() {
		try {
		{
		PushFollow(Follow._repositoryhead_in_repositoryrule109);
		repositoryhead();
		PopFollow();
		int alt2=2;
		int LA2_0 = input.LA(1);
		if ( (LA2_0==MOUNT) ) {
			alt2=1;
		}
		switch (alt2) 
		{
		case 1 :
			{
			PushFollow(Follow._repositorymountrule_in_repositoryrule111);
			repositorymountrule();
			PopFollow();

			}
			break;

		}

		int alt3=2;
		int LA3_0 = input.LA(1);
		if ( (LA3_0==ROOT) ) {
			alt3=1;
		}
		switch (alt3) 
		{
		case 1 :
			{
			PushFollow(Follow._repositoryrootrule_in_repositoryrule114);
			repositoryrootrule();
			PopFollow();

			}
			break;

		}

		PushFollow(Follow._repositorybody_in_repositoryrule117);
		repositorybody();
		PopFollow();

		   mbReplacingBody = false;
		   mbReplacingRepository = false;
		 

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "repositoryrule"


	// $ANTLR start "repositoryhead"
	[GrammarRule("repositoryhead")]
	private void repositoryhead() {
		CommonTree h = null;
		CommonTree nm = null;

		try {
		{
		int alt4=2;
		int LA4_0 = input.LA(1);
		if ( (LA4_0==REPOSITORY) ) {
			alt4=1;
		}
		else if ( (LA4_0==REP) ) {
			alt4=2;
		}

		else {
			NoViableAltException nvae = new NoViableAltException("", 4, 0, input, 1);
			throw nvae;
		}
		switch (alt4) 
		{
		case 1 :
			{
			h=(CommonTree)Match(input,REPOSITORY,Follow._REPOSITORY_in_repositoryhead141);

			     PrintSymbol(h);
			   

			}
			break;
		case 2 :
			{
			h=(CommonTree)Match(input,REP,Follow._REP_in_repositoryhead149);

			     PrintSymbol(h);
			   

			}
			break;

		}
		nm=(CommonTree)Match(input,NAME,Follow._NAME_in_repositoryhead157);

		    mCurrentRepository = RQ((nm!=null?nm.Text:null));
			 mbReplacingRepository = HasReplacement(mCurrentRepository);
			 PrintSymbol(nm);
		   

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "repositoryhead"


	// $ANTLR start "repositorymountrule"
	[GrammarRule("repositorymountrule")]
	private void repositorymountrule() {
		CommonTree m = null;
		CommonTree n = null;

		try {
		{
		m=(CommonTree)Match(input,MOUNT,Follow._MOUNT_in_repositorymountrule189);

		     PrintSymbol(m);
		   
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_repositorymountrule195);

		     PrintSymbol(n);
		   

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "repositorymountrule"


	// $ANTLR start "repositoryrootrule"
	[GrammarRule("repositoryrootrule")]
	private void repositoryrootrule() {
		CommonTree r = null;
		CommonTree n = null;

		try {
		{
		r=(CommonTree)Match(input,ROOT,Follow._ROOT_in_repositoryrootrule218);

		     PrintSymbol(r);
		   
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_repositoryrootrule224);

		     PrintSymbol(n);  
		   

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "repositoryrootrule"


	// $ANTLR start "repositorybody"
	[GrammarRule("repositorybody")]
	private void repositorybody() {
		try {
			{
			int cnt5=0;
			do {
				int alt5=2;
				int LA5_0 = input.LA(1);
				if ( (LA5_0==PATH) ) {
					alt5=1;
				}

				if (alt5 == 1) {
					PushFollow(Follow._pathrule_in_repositorybody246);
					pathrule();
					PopFollow();

					PushFollow(Follow._itembody_in_repositorybody248);
					itembody();
					PopFollow();
				}
				else {
					if (cnt5 >= 1) break;
					EarlyExitException eee5 = new EarlyExitException( 5, input );
					throw eee5;
				}
				cnt5++;
			} while (true);

			}

		}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "repositorybody"


	// $ANTLR start "pathrule"
	[GrammarRule("pathrule")]
	private void pathrule() {
		CommonTree PATH1 = null;
		CommonTree n = null;
		CommonTree NORECURSIVE1 = null;

		try {
		{

		    mbReplacingBody = false;
		   
		PATH1=(CommonTree)Match(input,PATH,Follow._PATH_in_pathrule281);

		    PrintSymbol(PATH1);
		   
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_pathrule287);

		    PrintSymbol(n);
		   
		int alt6=2;
		int LA6_0 = input.LA(1);
		if ( (LA6_0==NORECURSIVE) ) {
			alt6=1;
		}
		switch (alt6) 
		{
		case 1 :
			{
			NORECURSIVE1=(CommonTree)Match(input,NORECURSIVE,Follow._NORECURSIVE_in_pathrule302);

			       PrintSymbol(NORECURSIVE1);
			     

			}
			break;

		}


		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "pathrule"


	// $ANTLR start "itembody"
	[GrammarRule("itembody")]
	private void itembody() {
		try {
			{

			   mbReplacingBody = mbReplacingRepository;

			   if (mbReplacingBody)
			      mBuilder.Append(GetReplacement(mCurrentRepository));
			 
			int alt7=4;
			switch (input.LA(1)) 
			{
			case BR:
			case BRANCH:
			case LABEL:
			case LB:
				{
				alt7 = 1;
				}
				break;
			case SH:
			case SHELVE:
				{
				alt7 = 2;
				}
				break;
			case BRANCHPERTASK:
				{
				alt7 = 3;
				}
				break;
			case SMARTBRANCH:
				{
				alt7 = 4;
				}
				break;
			default:
				NoViableAltException nvae = new NoViableAltException("", 7, 0, input, 1);
				throw nvae;
			}

			switch (alt7) 
			{
			case 1 :
				{
				PushFollow(Follow._normalbranch_in_itembody338);
				normalbranch();
				PopFollow();

				}
				break;
			case 2 :
				{
				PushFollow(Follow._shelverule_in_itembody351);
				shelverule();
				PopFollow();

				}
				break;
			case 3 :
				{
				PushFollow(Follow._taskperbranchrule_in_itembody364);
				taskperbranchrule();
				PopFollow();

				}
				break;
			case 4 :
				{
				PushFollow(Follow._smartbranchrule_in_itembody377);
				smartbranchrule();
				PopFollow();

				}
				break;

			}

			   mbReplacingBody = false;
			 

			}

		}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "itembody"


	// $ANTLR start "normalbranch"
	[GrammarRule("normalbranch")]
	private void normalbranch() {
		try {
			{
			int alt9=2;
			int LA9_0 = input.LA(1);
			if ( ((LA9_0>=BR && LA9_0<=BRANCH)) ) {
				alt9=1;
			}
			else if ( ((LA9_0>=LABEL && LA9_0<=LB)) ) {
				alt9=2;
			}

			else {
				NoViableAltException nvae = new NoViableAltException("", 9, 0, input, 1);
				throw nvae;
			}
			switch (alt9) 
			{
			case 1 :
				{
				PushFollow(Follow._branchrule_in_normalbranch411);
				branchrule();
				PopFollow();

				int alt8=2;
				int LA8_0 = input.LA(1);
				if ( ((LA8_0>=LABEL && LA8_0<=LB)) ) {
					alt8=1;
				}
				switch (alt8) 
				{
				case 1 :
					{
					PushFollow(Follow._labelrule_in_normalbranch413);
					labelrule();
					PopFollow();

					}
					break;

				}


				}
				break;
			case 2 :
				{
				PushFollow(Follow._labelrule_in_normalbranch420);
				labelrule();
				PopFollow();

				}
				break;

			}
			int alt10=2;
			int LA10_0 = input.LA(1);
			if ( ((LA10_0>=CHECKOUT && LA10_0<=CO)) ) {
				alt10=1;
			}
			switch (alt10) 
			{
			case 1 :
				{
				PushFollow(Follow._checkoutrule_in_normalbranch424);
				checkoutrule();
				PopFollow();

				}
				break;

			}


			}

		}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "normalbranch"


	// $ANTLR start "branchrule"
	[GrammarRule("branchrule")]
	private void branchrule() {
		CommonTree BR2 = null;
		CommonTree BRANCH3 = null;
		CommonTree n = null;
		CommonTree r = null;
		CommonTree b = null;
		CommonTree c = null;
		CommonTree co = null;
		CommonTree CUTINHERITANCE4 = null;
		CommonTree cutn = null;

		try {
		{
		int alt11=2;
		int LA11_0 = input.LA(1);
		if ( (LA11_0==BRANCH) ) {
			alt11=1;
		}
		else if ( (LA11_0==BR) ) {
			alt11=2;
		}

		else {
			NoViableAltException nvae = new NoViableAltException("", 11, 0, input, 1);
			throw nvae;
		}
		switch (alt11) 
		{
		case 1 :
			{
			BRANCH3=(CommonTree)Match(input,BRANCH,Follow._BRANCH_in_branchrule446);

			}
			break;
		case 2 :
			{
			BR2=(CommonTree)Match(input,BR,Follow._BR_in_branchrule452);

			}
			break;

		}
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_branchrule458);
		int alt12=3;
		int LA12_0 = input.LA(1);
		if ( (LA12_0==REVNO) ) {
			alt12=1;
		}
		else if ( (LA12_0==CHANGESET) ) {
			alt12=2;
		}
		switch (alt12) 
		{
		case 1 :
			{
			r=(CommonTree)Match(input,REVNO,Follow._REVNO_in_branchrule471);
			b=(CommonTree)Match(input,NAME,Follow._NAME_in_branchrule475);

			}
			break;
		case 2 :
			{
			c=(CommonTree)Match(input,CHANGESET,Follow._CHANGESET_in_branchrule492);
			co=(CommonTree)Match(input,NAME,Follow._NAME_in_branchrule496);

			}
			break;

		}
		int alt13=2;
		int LA13_0 = input.LA(1);
		if ( (LA13_0==CUTINHERITANCE) ) {
			alt13=1;
		}
		switch (alt13) 
		{
		case 1 :
			{
			CUTINHERITANCE4=(CommonTree)Match(input,CUTINHERITANCE,Follow._CUTINHERITANCE_in_branchrule513);
			cutn=(CommonTree)Match(input,NAME,Follow._NAME_in_branchrule517);

			}
			break;

		}

		PrintSymbol(BRANCH3);
		PrintSymbol(BR2);
		PrintSymbol(n);
		PrintSymbol(r);
		PrintSymbol(b);
		PrintSymbol(c);
		PrintSymbol(co);
		PrintSymbol(CUTINHERITANCE4);
		PrintSymbol(cutn);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "branchrule"


	// $ANTLR start "labelrule"
	[GrammarRule("labelrule")]
	private void labelrule() {
		CommonTree LABEL5 = null;
		CommonTree LB6 = null;
		CommonTree n = null;

		try {
		{
		int alt14=2;
		int LA14_0 = input.LA(1);
		if ( (LA14_0==LABEL) ) {
			alt14=1;
		}
		else if ( (LA14_0==LB) ) {
			alt14=2;
		}

		else {
			NoViableAltException nvae = new NoViableAltException("", 14, 0, input, 1);
			throw nvae;
		}
		switch (alt14) 
		{
		case 1 :
			{
			LABEL5=(CommonTree)Match(input,LABEL,Follow._LABEL_in_labelrule549);

			}
			break;
		case 2 :
			{
			LB6=(CommonTree)Match(input,LB,Follow._LB_in_labelrule555);

			}
			break;

		}
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_labelrule560);

		PrintSymbol(LABEL5);
		PrintSymbol(LB6);
		PrintSymbol(n);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "labelrule"


	// $ANTLR start "shelverule"
	[GrammarRule("shelverule")]
	private void shelverule() {
		CommonTree SHELVE7 = null;
		CommonTree SH8 = null;
		CommonTree shelveId = null;

		try {
		{
		int alt15=2;
		int LA15_0 = input.LA(1);
		if ( (LA15_0==SHELVE) ) {
			alt15=1;
		}
		else if ( (LA15_0==SH) ) {
			alt15=2;
		}

		else {
			NoViableAltException nvae = new NoViableAltException("", 15, 0, input, 1);
			throw nvae;
		}
		switch (alt15) 
		{
		case 1 :
			{
			SHELVE7=(CommonTree)Match(input,SHELVE,Follow._SHELVE_in_shelverule588);

			}
			break;
		case 2 :
			{
			SH8=(CommonTree)Match(input,SH,Follow._SH_in_shelverule594);

			}
			break;

		}
		shelveId=(CommonTree)Match(input,NAME,Follow._NAME_in_shelverule599);

		PrintSymbol(SHELVE7);
		PrintSymbol(SH8);
		PrintSymbol(shelveId);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "shelverule"


	// $ANTLR start "checkoutrule"
	[GrammarRule("checkoutrule")]
	private void checkoutrule() {
		CommonTree CHECKOUT9 = null;
		CommonTree CO10 = null;
		CommonTree n = null;

		try {
		{
		int alt16=2;
		int LA16_0 = input.LA(1);
		if ( (LA16_0==CHECKOUT) ) {
			alt16=1;
		}
		else if ( (LA16_0==CO) ) {
			alt16=2;
		}

		else {
			NoViableAltException nvae = new NoViableAltException("", 16, 0, input, 1);
			throw nvae;
		}
		switch (alt16) 
		{
		case 1 :
			{
			CHECKOUT9=(CommonTree)Match(input,CHECKOUT,Follow._CHECKOUT_in_checkoutrule627);

			}
			break;
		case 2 :
			{
			CO10=(CommonTree)Match(input,CO,Follow._CO_in_checkoutrule633);

			}
			break;

		}
		n=(CommonTree)Match(input,NAME,Follow._NAME_in_checkoutrule638);

		PrintSymbol(CHECKOUT9);
		PrintSymbol(CO10);
		PrintSymbol(n);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "checkoutrule"


	// $ANTLR start "taskperbranchrule"
	[GrammarRule("taskperbranchrule")]
	private void taskperbranchrule() {
		CommonTree item = null;
		CommonTree baseline = null;
		CommonTree BRANCHPERTASK11 = null;
		CommonTree BASELINE12 = null;

		try {
		{
		BRANCHPERTASK11=(CommonTree)Match(input,BRANCHPERTASK,Follow._BRANCHPERTASK_in_taskperbranchrule665);
		item=(CommonTree)Match(input,NAME,Follow._NAME_in_taskperbranchrule669);
		int alt17=2;
		int LA17_0 = input.LA(1);
		if ( (LA17_0==BASELINE) ) {
			alt17=1;
		}
		switch (alt17) 
		{
		case 1 :
			{
			BASELINE12=(CommonTree)Match(input,BASELINE,Follow._BASELINE_in_taskperbranchrule680);
			baseline=(CommonTree)Match(input,NAME,Follow._NAME_in_taskperbranchrule684);

			}
			break;

		}

		PrintSymbol(BRANCHPERTASK11);
		PrintSymbol(item);
		PrintSymbol(BASELINE12);
		PrintSymbol(baseline);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "taskperbranchrule"


	// $ANTLR start "smartbranchrule"
	[GrammarRule("smartbranchrule")]
	private void smartbranchrule() {
		CommonTree t = null;
		CommonTree cs = null;
		CommonTree l = null;
		CommonTree lab = null;
		CommonTree SMARTBRANCH13 = null;
		CommonTree CHANGESET14 = null;

		try {
		{
		SMARTBRANCH13=(CommonTree)Match(input,SMARTBRANCH,Follow._SMARTBRANCH_in_smartbranchrule713);
		t=(CommonTree)Match(input,NAME,Follow._NAME_in_smartbranchrule717);
		int alt18=3;
		int LA18_0 = input.LA(1);
		if ( (LA18_0==CHANGESET) ) {
			alt18=1;
		}
		else if ( (LA18_0==LABEL) ) {
			alt18=2;
		}
		switch (alt18) 
		{
		case 1 :
			{
			CHANGESET14=(CommonTree)Match(input,CHANGESET,Follow._CHANGESET_in_smartbranchrule729);
			cs=(CommonTree)Match(input,NAME,Follow._NAME_in_smartbranchrule733);

			}
			break;
		case 2 :
			{
			l=(CommonTree)Match(input,LABEL,Follow._LABEL_in_smartbranchrule748);
			lab=(CommonTree)Match(input,NAME,Follow._NAME_in_smartbranchrule752);

			}
			break;

		}

		PrintSymbol(SMARTBRANCH13);
		PrintSymbol(t);
		PrintSymbol(CHANGESET14);
		PrintSymbol(cs);
		PrintSymbol(l);
		PrintSymbol(lab);

		}

	}
		catch (RecognitionException e){
			ReportError(e);
			Recover(input,e);
		}
		finally {
		}
		return ;
	}
	// $ANTLR end "smartbranchrule"

	#region Follow sets
	private static class Follow {
		public static readonly BitSet _repositoryrule_in_selector87 = new BitSet(new ulong[]{0x0000000000000000uL});
		public static readonly BitSet _EOF_in_selector90 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _repositoryhead_in_repositoryrule109 = new BitSet(new ulong[]{0x0000000004440000uL});
		public static readonly BitSet _repositorymountrule_in_repositoryrule111 = new BitSet(new ulong[]{0x0000000004400000uL});
		public static readonly BitSet _repositoryrootrule_in_repositoryrule114 = new BitSet(new ulong[]{0x0000000000400000uL});
		public static readonly BitSet _repositorybody_in_repositoryrule117 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _REPOSITORY_in_repositoryhead141 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _REP_in_repositoryhead149 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_repositoryhead157 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _MOUNT_in_repositorymountrule189 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_repositorymountrule195 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _ROOT_in_repositoryrootrule218 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_repositoryrootrule224 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _pathrule_in_repositorybody246 = new BitSet(new ulong[]{0x00000000380300E0uL});
		public static readonly BitSet _itembody_in_repositorybody248 = new BitSet(new ulong[]{0x0000000000400002uL});
		public static readonly BitSet _PATH_in_pathrule281 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_pathrule287 = new BitSet(new ulong[]{0x0000000000200002uL});
		public static readonly BitSet _NORECURSIVE_in_pathrule302 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _normalbranch_in_itembody338 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _shelverule_in_itembody351 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _taskperbranchrule_in_itembody364 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _smartbranchrule_in_itembody377 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _branchrule_in_normalbranch411 = new BitSet(new ulong[]{0x0000000000030602uL});
		public static readonly BitSet _labelrule_in_normalbranch413 = new BitSet(new ulong[]{0x0000000000000602uL});
		public static readonly BitSet _labelrule_in_normalbranch420 = new BitSet(new ulong[]{0x0000000000000602uL});
		public static readonly BitSet _checkoutrule_in_normalbranch424 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _BRANCH_in_branchrule446 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _BR_in_branchrule452 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_branchrule458 = new BitSet(new ulong[]{0x0000000002001102uL});
		public static readonly BitSet _REVNO_in_branchrule471 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_branchrule475 = new BitSet(new ulong[]{0x0000000000001002uL});
		public static readonly BitSet _CHANGESET_in_branchrule492 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_branchrule496 = new BitSet(new ulong[]{0x0000000000001002uL});
		public static readonly BitSet _CUTINHERITANCE_in_branchrule513 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_branchrule517 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _LABEL_in_labelrule549 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _LB_in_labelrule555 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_labelrule560 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _SHELVE_in_shelverule588 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _SH_in_shelverule594 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_shelverule599 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _CHECKOUT_in_checkoutrule627 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _CO_in_checkoutrule633 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_checkoutrule638 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _BRANCHPERTASK_in_taskperbranchrule665 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_taskperbranchrule669 = new BitSet(new ulong[]{0x0000000000000012uL});
		public static readonly BitSet _BASELINE_in_taskperbranchrule680 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_taskperbranchrule684 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _SMARTBRANCH_in_smartbranchrule713 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_smartbranchrule717 = new BitSet(new ulong[]{0x0000000000010102uL});
		public static readonly BitSet _CHANGESET_in_smartbranchrule729 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_smartbranchrule733 = new BitSet(new ulong[]{0x0000000000000002uL});
		public static readonly BitSet _LABEL_in_smartbranchrule748 = new BitSet(new ulong[]{0x0000000000080000uL});
		public static readonly BitSet _NAME_in_smartbranchrule752 = new BitSet(new ulong[]{0x0000000000000002uL});
	}
	#endregion Follow sets
}
}
