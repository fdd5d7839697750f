/*
 * Builds, searches and edits a tree of ACL nodes. Each node holds a string t that is matched
 * against type arguments, a text, the object slots n, k and l, a byte payload b and an ordered
 * child list. Instance methods walk the tree depth first: Content and LstContent find matches in
 * pre-order, DeleteContent and Text rewrite descendants, and ToText dumps the subtree with one
 * line per node. Static helpers cover clock-based keys built from a shared counter, wildcard mask
 * matching, digit grouping and UTF-8 conversion. They also provide compact byte codecs for lists
 * of uint or float groups, whose string formatters the ToText dump uses when l holds such lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public sealed class ACL
{
 public string text { get; set; }
 public string t{ get; set; }
 public object n{ get; set; }
 public object k{ get; set; }
 public object l { get; set; }
 public byte[] b { get; set; }
 
 public object Tag;
 
 public long p=-1L;
 
 /// <summary>
 /// Backing list for the children. It is created once and never replaced, so the LstC setter and
 /// the C setter can only append to it.
 /// </summary>
 private List<ACL> _LstC=new List<ACL> (); 

 
 public List<ACL> LstC
 {
  get {return _LstC;}
  // Assigning a list does not replace the children: its non-null items are appended after the
  // existing ones, and a null list changes nothing.
  set 
   {
    if (value!=null){
     foreach (ACL c in value){if (c!=null) _LstC.Add(c);}
    }
   
   }
 } 

 public ACL C
  {
   // Reading gives the first child, or null when there is none. Assigning appends the node as the
   // last child rather than replacing the first, and a null value is ignored.
   get{if(_LstC.Count>0)return _LstC[0];else return null;}
   set { if(value!=null)_LstC.Add(value);}
  } 

 public ACL ()
 {
  
  
 }
 
#region procedure
 
 // Fo Content(st) (txt=null) Return ACL/0=null
 public ACL Content (string type)
 {
  
  // Pre-order search returning the first node, this one included, whose t equals type. A miss
  // comes back as a fresh empty ACL rather than null, so a child's result counts as found only
  // when its t is non-null, and callers must test t the same way.
  if (t==type) return this;
  
  foreach (ACL acl in LstC)
  {
   ACL x=acl.Content(type);
   if (x.t!=null) return x;
  }
  
  return new ACL();
 } 
 
 public ACL Content (string txt,string type)
 {
  // Same walk as Content(type), but both text and t must match. A child's result is accepted only
  // if both its t and text are non-null.
  if (t==type && text==txt) return this;
  
  foreach (ACL acl in LstC)
  {
   ACL x=acl.Content(txt,type);
   if (x.t!=null && x.text!=null) return x;
  }
  
  return new ACL();
 }
 
 public ACL ContentByText (string txt)
 {
  // Same walk, matching on text alone. A miss is again an empty ACL, recognised by its null text.
  if (text==txt) return this;
  
  foreach (ACL acl in LstC)
  {
   ACL x=acl.ContentByText(txt);
   if (x.text!=null) return x;
  }
  
  return new ACL();
 } 
 
 public void DeleteContent (string type)
 {
  // Removes every descendant, at any depth, whose t equals type, together with that descendant's
  // subtree; this node itself is never removed. Removing inside a foreach would make the list's
  // enumerator throw on its next step. So after each removal, goto leaves the loop and the scan
  // restarts from the first child, and the while ends only after a pass removes nothing.
  while (true)
  {
   foreach (ACL acl in LstC)
   {
    if(acl.t==type) {LstC.Remove(acl);goto next;}
    acl.DeleteContent(type);
   } // for
   break;
   next:;// for
  } // while
 } 
 
 public void DeleteContentByText(string txt)
 {
  // Same restart-after-removal scheme as DeleteContent, matching on text instead of t.
  while (true)
  {
   foreach (ACL acl in LstC)
   {
    if(acl.text==txt) {LstC.Remove(acl);goto next;}
    acl.DeleteContentByText(txt);
   } // for
   break;
   next:;// for
  } // while
 } 

 
 public void LstContent (string type,List<ACL> lstC)
 {
  // Appends this node and every matching descendant to lstC in pre-order. The caller owns the
  // list, and entries already in it are kept.
  if (t==type) lstC.Add(this);
  
  foreach (ACL acl in LstC)
   {
    acl.LstContent(type,lstC);
   }
  
 }

 public void LstContent (string txt,string type,List<ACL> lstC)
 {
  if (text==txt && t==type) lstC.Add(this);
  
  foreach (ACL acl in LstC)
  {
   acl.LstContent(txt,type,lstC);
  }

 }
 
 public List<ACL> LstContent (string type)
 {
  // Starts a fresh list and fills it through the three-argument overload, so the result is empty,
  // not null, when nothing matches.
  List<ACL> lstC=new List<ACL>();
  if (t==type) lstC.Add(this);
  
  foreach (ACL acl in LstC)
  {
   acl.LstContent(type,lstC);
  }
  
  return lstC;
 }
 
  
 
 public List<ACL> LstContent (string txt,string type)
 {
  List<ACL> lstC=new List<ACL>();
  if (text==txt && t==type) lstC.Add(this);
  
  foreach (ACL acl in LstC)
  {
   acl.LstContent(txt,type,lstC);
  }
  
  return lstC;
 }
 
 // Fo Content(st) (txt=null)  Return null
 public string Text (string type)
 {
   // Returns the text of the first pre-order match, or null when no node matches; a matching node
   // whose text is null also yields null.
   ACL c=Content (type);
   if (c.t!=null) return c.text;
   return null;
 }

 // Fo Contente(st) (txt!=null) 
 public void Text (string txt, string type)
 {
   // All descendants of the type are removed first. Afterwards exactly one descendant of that type
   // exists: the new node, appended as this node's last child.
   DeleteContent (type);
   ACL c=new ACL();
   c.text=txt;
   c.t=type;
   C=c;
 }
 
 // Only me , not C !!!
 public override string ToString()
 {
  // Each of t and text that is longer than 25 characters is cut to 22 characters plus "...". When
  // both are present, t comes first and a space separates them; when neither is present, the
  // result is null.
  string txt=null;
  if(text==null &&t!=null)
  {
   if (t.Length<=25)txt=t;
   else txt=t.Substring (0,22)+"...";
  }
  else if (text!=null &&t==null)
  {
   if (text.Length<=25)txt=text;
   else txt=text.Substring (0,22)+"...";
  }
  else if (text!=null &&t!=null)
  {
   if (t.Length<=25)txt=t;
   else txt=t.Substring (0,22)+"...";
   txt+=" ";
   if (text.Length<=25)txt+=text;
   else txt+=text.Substring (0,22)+"...";
  }
  return txt;
 }
  
 public string ToText ()
 {
  string txt=null;
  ToText(this,ref txt,null);
  // The dump ends every line with a newline, so only the trailing one is trimmed here.
  if (txt!=null) txt=txt.TrimEnd('\n');
  return txt;
 }

 #endregion procedure
 // Can not be in inside class
    static int count;
   

#region Static procedure
 public static void ToText (ACL C,ref string txt,string space)  // For tooltip !
 {
  // Appends one line for C, prefixed with space, then recurses into each child with one more '-'.
  // The root line has no prefix, its children get "-" and grandchildren "--". Fields appear only
  // when non-null, in the order t, text, n, k, l, b.
  string txt1="C:";
   
  if (C.t!=null) txt1+=" t:"+C.t;
  
  if (C.text!=null) txt1+=" text:"+C.text;
  
  if (C.n!=null)  txt1+=" n:"+C.n;
  
  if (C.k!=null)  
      {
       // A uint in k is printed in hex and an int in decimal; any other non-string type prints
       // only its type name.
       if (C.k is string) txt1+=" k:"+C.k;
       else if (C.k is uint) txt1+=" k:"+Convert.ToString ((UInt32)C.k , 16);
       else if (C.k is Int32) txt1+=" k:"+Convert.ToString ((Int32)C.k ); 
       else txt1+=" k:"+C.k.GetType().ToString();
      }
  
  if (C.l!=null)  
   {
       // l is rendered by its runtime type, using the group-list formatters below for uint and
       // float lists; an unmatched type prints only its type name.
       if (C.l is string) txt1+=" l:"+C.l;
       else if (C.l is byte) txt1+=" l:"+Convert.ToString ((byte)C.l , 16);
       else if (C.l is Int32) txt1+=" l:"+Convert.ToString ((int)C.l);
       else if (C.l is uint) txt1+=" l:"+Convert.ToString ((uint)C.l,16);
       else if (C.l is List<uint>) txt1+=" l:"+ACL.GroupIdToStr( C.l as List<uint>);
       else if (C.l is List<List<uint>>) txt1+=" l:"+ ACL.LstGroupIdToStr( C.l as List<List<uint>>);
       else if (C.l is List <Single>) txt1+=" l:"+ ACL.GroupVectorToStr( C.l as List<Single>);
       else if (C.l is List<List<Single>>) txt1+=" l:"+ ACL.LstGroupVectorToStr( C.l as List<List<Single>>);
       else  txt1+=" l:"+C.l.GetType().ToString();
   }
  
  if (C.b!=null) 
      {
       // Payloads under 200 bytes are shown as dash-separated hex pairs; longer ones are shown
       // only by their length.
       if (C.b.Length<200) txt1+=" b:"+BitConverter.ToString(C.b);
       else txt1+=" b.len:"+C.b.Length.ToString();
  }
    
  txt+=space+txt1+"\n";
  
  foreach (ACL LC in C.LstC){ToText(LC,ref txt,space+"-");}
  
 }

 #region Sorting
 public static int CompareString (string s1, string s2)
 {
  // Compares character by character, each pair through culture-sensitive string.Compare on
  // one-character strings. On a common prefix the shorter string sorts first, so "ab" against
  // "abc" gives -1. A null argument gives an empty StringBuilder, so null sorts like an empty
  // string.
  StringBuilder SS1=new StringBuilder(s1);
  StringBuilder SS2=new StringBuilder(s2);
  
  int len=(SS1.Length>SS2.Length)?SS2.Length:SS1.Length;
  
  for(int i=0; i <len; i++)
  {
   int ret=string.Compare(SS1[i].ToString(),SS2[i].ToString());
     if (ret!=0) return ret;
  }
  if (SS1.Length<SS2.Length) return -1;
  else return (SS1.Length>SS2.Length)?1:0;
 }
 
 public static ACL SortLstC (ACL C)
 {
  if (C.LstC.Count<2) return C;
  
  
  
  Comparison<ACL> MySort;
  MySort = delegate (ACL C1, ACL C2) {
   return ACL.CompareString(C1.text,C2.text);
   };
  
  // Sorts the children in place by text through CompareString. List.Sort is not stable, so
  // children with equal text may swap order.
  C.LstC.Sort(MySort);
   

  return C;
 }
 #endregion Sorting

 
 // It is not ID!!!
 public static string GetKey ()
 {
  // The counter is stepped before use, so the first key carries 0001. Once the count passes
  // 0xffff, it restarts at 0.
  if (++count>0xffff ) count=0;
  // A key is the nine-character prefix, twelve clock digits yyMMddHHmmss and four lowercase hex
  // digits of the counter, 25 characters in all. Keys made within the same second differ only in
  // the counter.
  return new StringBuilder("KEYNIS007").Append(DateTime.Now.ToString("yyMMddHHmmss")).Append(Convert.ToString(count,16).PadLeft(4,'0'))
   .ToString();
 }
 
 public static DateTime KeyToDateTime (string key)
 {
  DateTime dt=DateTime.MinValue;
  // A key that is null, lacks the prefix or is not exactly 25 characters long yields
  // DateTime.MinValue.
  if(key!=null && key.Contains ("KEYNIS007") && key.Length==25)
  {
   // Characters 9 to 20 are the clock digits. They are rebuilt as a 20yy-MM-dd HH:mm:ss string and
   // parsed with the current culture, so seconds are the finest unit recovered.
   return Convert.ToDateTime("20"+key.Substring(9,2)
    +"-"+key.Substring(11,2)+"-"+key.Substring(13,2)+" "
    +key.Substring(15,2)+":"+key.Substring(17,2)+":"+key.Substring(19,2));
  }
  return dt;
 }

 public static bool IsKey (string k)
 { 
  // Unlike KeyToDateTime, which accepts the prefix anywhere in the string, this requires the
  // prefix at the start.
  if (k!=null && k.Length==25 &&
      k.Substring(0,9)=="KEYNIS007") return true;
  return false;
 } 

 public static bool CompareMask (string str,string mask)
 {
  // Two nulls match, and a null mask matches nothing else. "*" matches any str, null included,
  // because it is tested before str is checked.
  if ((mask==null) & (str==null)) return true;
  if (mask==null) return false;
  if (String.Compare (mask,"*")==0) return true;
  if (str==null) return false;
  
  
  if (String.Compare(str,mask,StringComparison.CurrentCultureIgnoreCase)==0) return true;
  
  
  if (mask.Contains(";"))
  {
   // A mask containing ';' is a list of alternatives, each tried recursively. '#' splits only when
   // no ';' is present, so "a*;b#c" tries "a*" and "b#c", and the second is split again.
   foreach (string m in mask.Split (';')){if(CompareMask(str,m))return true;}
  }
  else if (mask.Contains("#"))
  {
   foreach (string m in mask.Split ('#')){if(CompareMask(str,m))return true;}
  }
  
  else if (mask.Length<=str.Length+1 && mask.Length>1)
  {
   
   //Last must be * (for length==1)
   if ( (mask.Length>1) && (mask.Substring (0,1)=="*"))
    return str.EndsWith(mask.Remove (0,1),StringComparison.CurrentCultureIgnoreCase);
   // Here the mask has at least two characters and at most one more than str. A leading '*' has
   // already been handled as a case-insensitive suffix test, so "*bc" matches "abc". A trailing
   // '*' means the rest of the mask must equal the first mask.Length-1 characters of str, and the
   // length guard keeps that Substring in range: "ab*" against "ABC" compares "ab" with "AB" and
   // matches.
   if (String.Compare (mask,(mask.Length-1),"*",0,1,StringComparison.Ordinal)==0)
   {
    string mask1=mask.Remove (mask.Length-1);
    string str1=str.Substring (0,mask.Length-1);
    if (mask1!=null && str1!=null)
     {
      if (String.Compare (mask1,str1,StringComparison.CurrentCultureIgnoreCase)==0) 
       return true;
     }
     else if (mask1==str1) return true;
   }
  } 
  
  //Last must be * (for length==1)
  else if (mask.Length>str.Length &&
    String.Compare (mask,(mask.Length-1),"*",0,1,StringComparison.Ordinal)==0)
    {
     string mask1=mask.Remove (mask.Length-1);
     if (mask1!=null && String.Compare (mask1,str,StringComparison.CurrentCultureIgnoreCase)==0) return true;
     
    }
  
  // Anything that falls through does not match, including a mask with '*' only in its middle, such
  // as "a*c".
  return false; 
 }
 
 
 public static string FormattedNumber (long number)
 {
  string txt=null;
  StringBuilder SB=new StringBuilder(number.ToString());
  int count=0;
  // Walks the decimal string from its last character and emits a space after every third digit,
  // but only when another digit precedes it, so a minus sign never forms its own group. The result
  // comes out backwards and is reversed below: 1234567 gives "765 432 1" and then "1 234 567",
  // while -123 gets no space.
  for(int i=SB.Length-1;i>=0;i--)
  {
   txt+=SB[i].ToString();
   count++;
   if (count==3 && i>0 && char.IsDigit(SB[i-1])) {txt+=" ";count=0;}
  }
  
  SB=new StringBuilder(txt);txt=null;
  
  for(int i=SB.Length-1;i>=0;i--)
  {
   txt+=SB[i].ToString();
  }
  
  return txt ;
 }
 
 
 public static byte[] ToBA (string str)
 {
  // Null or empty input gives null rather than an empty array.
  if ( str==null || str.Length==0) return null;
  return Encoding.UTF8.GetBytes (str);
 }
 
 public static string ToStr (byte[] ba)
 {
  // Null or empty input gives null rather than an empty string.
  if (ba==null || ba.Length==0) return null;
  return Encoding.UTF8.GetString ( ba );
 }
 
 public static ACL BAtoText (ACL C)
 {
  // For this node and every descendant, decodes b as UTF-8 into text, overwriting any existing
  // text, and then clears b. A null node is returned as it is.
  if(C!=null)
  {
   if (C.b!=null)
   {
    C.text=Encoding.UTF8.GetString ( C.b );
    C.b=null;
   }
   
   foreach (ACL c in C.LstC) BAtoText(c);
  }
  return C;
 }

 #region list ba conversion
 
 /// <summary>
 /// The output is a total-length header, then for each group its value count and its values in
 /// blocks of up to four. Each block is led by a flag byte holding two bits per value, the lowest
 /// pair for the first value. Flag 0 means one byte, 1 two bytes and 2 three bytes, all low byte
 /// first. Flag 3 stores only bits 24 to 31.
 /// </summary>
 public static byte[] LstGroupIdToBA(List<List<uint>> LstGroupId)
 {
  if (LstGroupId==null) return null;
  if (LstGroupId.Count==0) return new byte[0];
  
  List<byte> buf=new List<byte>();
  
  int i=0  ;
  uint iUint=0;
  byte Info=0;
  int j=0;
  
  foreach(List<uint> GroupId in LstGroupId)
  {
   // A count up to 127 takes one byte. A larger count, up to 32767, takes two bytes, high byte
   // first, with the top bit set as a marker. Each group must hold at least one value, because the
   // loop reads the first value unconditionally.
   if (GroupId.Count>32767) throw new Exception ("E1");
   
   if (GroupId.Count<128) buf.Add((byte)(GroupId.Count));
   else
   {
    buf.Add((byte)((GroupId.Count|32768)>>8));
    buf.Add((byte)(GroupId.Count));
   }
   
   for(i=0;;)
   {
    // A zero flag byte is reserved now and overwritten once the block's widths are known; j
    // remembers its position.
    Info=0;buf.Add(Info);j=buf.Count-1; 
    
    iUint=GroupId[i++];
    if(iUint<256){buf.Add((byte)(iUint));}
    else if (iUint<65536){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));Info|=1;}
    else if (iUint<16777215){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));buf.Add((byte)(iUint>>16));Info|=2;}
    else {buf.Add((byte)(iUint>>24));Info|=3;}
    // Leaving after any of the four values closes a short final block, and the bit pairs of the
    // unwritten values stay zero.
    if (i==GroupId.Count) {buf[j]=Info;break;}
    
    iUint=GroupId[i++];
    if(iUint<256){buf.Add((byte)(iUint));}
    else if (iUint<65536){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));Info|=4;}
    else if (iUint<16777215){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));buf.Add((byte)(iUint>>16));Info|=8;}
    else {buf.Add((byte)(iUint>>24));Info|=12;}
    if (i==GroupId.Count) {buf[j]=Info;break;}
    
    iUint=GroupId[i++];
    if(iUint<256){buf.Add((byte)(iUint));}
    else if (iUint<65536){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));Info|=16;}
    else if (iUint<16777215){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));buf.Add((byte)(iUint>>16));Info|=32;}
    else {buf.Add((byte)(iUint>>24));Info|=48;}
    if (i==GroupId.Count) {buf[j]=Info;break;}

    iUint=GroupId[i++];
    if(iUint<256){buf.Add((byte)(iUint));}
    else if (iUint<65536){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));Info|=64;}
    else if (iUint<16777215){buf.Add((byte)(iUint));buf.Add((byte)(iUint>>8));buf.Add((byte)(iUint>>16));Info|=128;}
    else {buf.Add((byte)(iUint>>24));Info|=192;}
    if (i==GroupId.Count) {buf[j]=Info;break;}
    
    buf[j]=Info;               
   } // for  (long parts)
   
  } // foreach (short or/and long parts)
  
  // The header is the size of the whole array, itself included. A body under 127 bytes gets one
  // byte holding Len+1; otherwise it gets three bytes holding Len+3, high first, with 0x800000 set
  // as the marker. One group holding 5 and 300 has the five-byte body 02 04 05 2C 01, so the
  // result is 06 02 04 05 2C 01.
  int Len=buf.Count;
  if (Len<0x7f)//127
  {
   buf.Insert (0,(byte)(Len+1));
  }
  else if (Len<0x7ffffd)//8388605
  {
   Len+=3;
   buf.Insert (0,(byte)((Len|0x800000)>>16));
   buf.Insert (1,(byte)(Len>>8));
   buf.Insert (2,(byte)(Len));
  }
  else throw new Exception ("E2");
  
  return buf.ToArray();
 }
 
 public static List<List<uint>> BAtoLstGroupId(byte[] baId)
 {
  // Reverses LstGroupIdToBA: groups are read until the offset given by the header is reached. Null
  // gives null, and an empty array gives an empty list. Multi-byte values are rebuilt with
  // BitConverter.ToUInt32 from low-byte-first arrays, which matches the encoder on little-endian
  // hosts.
  if (baId==null) return null;
  
  List<List<uint>> lst=new List<List<uint>>();
  
  if (baId.Length==0)return lst;// Not null
  
  int i=0;
  byte b=0;
  int n=0;
  int Count=baId[n++];
  // A set top bit marks the three-byte header; the marker bit is dropped before the length is
  // used.
  if ((Count&0x80)==0x80) {Count=(baId[0]&0x7f)<<16;Count|=baId[n++]<<8;Count|=baId[n++];}
  
  for(; n<Count;)
  {
   var lstGroup=new List<uint>();
   
   int GroupCount=baId[n++];
   if ((GroupCount&0x80) == 0x80) {GroupCount=(GroupCount&0x7f)<<8;GroupCount|=baId[n++];}
   
   for(i=0;;)
   {
    // 1
    b=baId[n++];
    // The low two bits of the flag byte give the first value's width, and the pairs masked by
    // 0x0c, 0x30 and 0xc0 serve values two to four. Flag 3 puts the stored top byte over 0xFFFFFF,
    // so 0x00FFFFFF and 0xFFFFFFFF come back exactly, but other values above 0xFFFFFE do not.
    if ( (b&3) == 00 )
    {lstGroup.Add(baId[n++]);}
    else if ( (b&3) ==01)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],0,0,},0));}
    else if ( (b&3) ==02)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],baId[n++],0,},0));}
    else {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{0xff,0xff,0xff,baId[n++],},0));}
    if ((++i)==GroupCount) break;
    
    // 2
    if ( (b&0x0c) == 0x00 )
    {lstGroup.Add(baId[n++]);}
    else if ( (b&0x0c) ==0x04)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],0,0,},0));}
    else if ( (b&0x0c) ==0x08)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],baId[n++],0,},0));}
    else {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{0xff,0xff,0xff,baId[n++],},0));}
    if ((++i)==GroupCount) break;
    
    // 3
    if ( (b&0x30) == 00 )
    {lstGroup.Add(baId[n++]);}
    else if ( (b&0x30) ==0x10)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],0,0,},0));}
    else if ( (b&0x30) ==0x20)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],baId[n++],0,},0));}
    else {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{0xff,0xff,0xff,baId[n++],},0));}
    if ((++i)==GroupCount) break;
    
    // 4
    if ( (b&0xc0) == 00 )
    {lstGroup.Add(baId[n++]);}
    else if ( (b&0xc0) ==0x40)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],0,0,},0));}
    else if ( (b&0xc0) ==0x80)
    {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{baId[n++],baId[n++],baId[n++],0,},0));}
    else {lstGroup.Add(BitConverter.ToUInt32 (new byte[]{0xff,0xff,0xff,baId[n++],},0));}
    if ((++i)==GroupCount) break;
    
   } // for  (long parts) 
   
   lst.Add(lstGroup);
   
  } // for (short or/and long parts)
      
  return lst;
 }
 
 public static string GroupIdToStr(List<uint> GroupId)
 {
  string Ge=null;
  if(GroupId==null) return Ge;
  
  // Values are joined as lowercase hex separated by ';', so {10, 300} gives "a;12c". A null or
  // empty list gives null.
  foreach (uint gg in GroupId){Ge+=Convert.ToString (gg,16)+";";}
  
  if(Ge!=null)return Ge.TrimEnd(';');
  return Ge;
 }
 
 public static string LstGroupIdToStr(List<List<uint>> LstGroupId)
 {
  string Ge=null;
  if(LstGroupId==null) return Ge;
  
  foreach(List<uint> GroupId in LstGroupId)
  {Ge+=GroupIdToStr (GroupId)+"/";}
  
  if(Ge!=null)return Ge.TrimEnd('/');
  return Ge;
 }

 public static List<List<uint>> AddLstGroupId(List<List<uint>> LstGroupId,List<List<uint>> LstGroupId_addendum)
 {
  // Merges the addendum's groups into LstGroupId and returns that same, modified list. A group
  // equal element by element to one already present is skipped, and this includes duplicates
  // inside the addendum. LstGroupId must not be null when there is something to add.
  if(LstGroupId_addendum==null||LstGroupId_addendum.Count==0)return LstGroupId;

  foreach(List<uint> GroupId  in LstGroupId_addendum ){AddGroupId(LstGroupId,GroupId);}
  
  return LstGroupId;
 }
 
 public static List<List<uint>> AddGroupId(List<List<uint>> LstGroupId,List<uint> GroupId_addendum)
 {
  if(GroupId_addendum==null||GroupId_addendum.Count==0) return LstGroupId;
  
  // Linear search for a group with the same count and the same values in the same order; at the
  // first difference, the goto skips to the next group. When none matches, the addendum list
  // object itself is appended, so later changes to it show up in LstGroupId.
  foreach(List<uint> GroupId in LstGroupId)
  {
   if(GroupId.Count==GroupId_addendum.Count)
   {
    for(int i=0;i<GroupId_addendum.Count;i++){if(GroupId[i]!=GroupId_addendum[i]){goto Loop;}}
    return LstGroupId;
     
   }
   Loop:;
  }
   
   // Not found in list 
   LstGroupId.Add(GroupId_addendum);
  
  return LstGroupId;
 }
 
 public static byte[] IdToBA(uint Id)
 {
  // Max id== 0x3FFFFF (3FFFFF FFFFFF)
  const uint Mask7bit=0x7f;
  
  // Seven bits go in each byte, low bits first, with the top bit set on each byte that is followed
  // by another. The third byte carries eight bits, which sets the 0x3FFFFF limit; a larger id
  // gives null. For 300 the bytes are 0xAC (44 plus the marker) and 0x02.
  if (Id>0x3FFFFF)return null;

  if ( Id<128 )
  {
   byte[] ba=new byte[] {(byte)(Id),};
   return ba;
  }

  List<byte> lst=new List<byte>();
  lst.Add ((byte)((Id&Mask7bit)|0x80));

  Id=Id>>7;

  if (Id<128 ){lst.Add ((byte)(Id));return lst.ToArray();}
  lst.Add ((byte)((Id&Mask7bit)|0x80));
  Id=Id>>7;
  lst.Add ((byte)(Id));

  return lst.ToArray();
 }
 
 public static uint BAtoId(byte[] ba)
 {
  // The layout is chosen by array length, not by marker bits, which pairs it with IdToBA: [0xAC,
  // 0x02] gives 44 + 2*128 = 300. Any other length, empty included, gives uint.MaxValue.
  if (ba.Length==1){ return ba[0];}
  else if (ba.Length==2){ return (uint)((ba[0]&0x7f) | ((ba[1]&0x7f)<<7));}
  else if (ba.Length==3){ return (uint)((ba[0]&0x7f) | ((ba[1]&0x7f)<<7)|(ba[2]<<14));}
  
  return uint.MaxValue;
 }
 
 public static byte[] LstGroupVectorToBA(List<List<Single>> LstGroupVector)
 {
  // Uses the same header, group-count and flag layout as LstGroupIdToBA. Each float is stored as
  // its bytes, most significant first, with trailing zero bytes dropped by Trim, and the flag
  // records the kept width. Trim keeps at least two bytes, so this encoder never produces flag 0.
  if (LstGroupVector==null) return null;
  if (LstGroupVector.Count==0) return new byte[0];
  
  List<byte> buf=new List<byte>();
  
  int i=0  ;
  byte[] iSingle=null;
  byte Info=0;
  int j=0;
  
  foreach(List<Single> GroupVector in LstGroupVector)
  {
   if (GroupVector.Count>32767) throw new Exception ("E3");
   
   if (GroupVector.Count<128) buf.Add((byte)(GroupVector.Count));
   else
   {
    buf.Add((byte)((GroupVector.Count|32768)>>8));
    buf.Add((byte)(GroupVector.Count));
   }
   
   for(i=0;;)
   {
    Info=0;buf.Add(Info);j=buf.Count-1; 
    
    // GetBytes yields platform order, which is low byte first on little-endian hosts. Reverse puts
    // the sign and exponent byte first, so zero low mantissa bytes fall at the end. 1.0f is 3F 80
    // 00 00 and is stored as 3F 80 with flag 1.
    iSingle=Trim((ACL.Reverse(BitConverter.GetBytes (GroupVector[i++]))));
    if(iSingle.Length==1){buf.AddRange (iSingle);}
    else if (iSingle.Length==2){buf.AddRange (iSingle);Info|=1;}
    else if (iSingle.Length==3){buf.AddRange (iSingle);Info|=2;}
    else {buf.AddRange (iSingle);Info|=3;}
    if (i==GroupVector.Count) {buf[j]=Info;break;}
    
    iSingle=Trim((ACL.Reverse(BitConverter.GetBytes (GroupVector[i++]))));
    if(iSingle.Length==1){buf.AddRange (iSingle);}
    else if (iSingle.Length==2){buf.AddRange (iSingle);Info|=4;}
    else if (iSingle.Length==3){buf.AddRange (iSingle);Info|=8;}
    else {buf.AddRange (iSingle);Info|=12;}
    if (i==GroupVector.Count) {buf[j]=Info;break;}
    
    iSingle=Trim((ACL.Reverse(BitConverter.GetBytes (GroupVector[i++]))));
    if(iSingle.Length==1){buf.AddRange (iSingle);}
    else if (iSingle.Length==2){buf.AddRange (iSingle);Info|=16;}
    else if (iSingle.Length==3){buf.AddRange (iSingle);Info|=32;}
    else {buf.AddRange (iSingle);Info|=48;}
    if (i==GroupVector.Count) {buf[j]=Info;break;}

    iSingle=Trim((ACL.Reverse(BitConverter.GetBytes (GroupVector[i++]))));
    if(iSingle.Length==1){buf.AddRange (iSingle);}
    else if (iSingle.Length==2){buf.AddRange (iSingle);Info|=64;}
    else if (iSingle.Length==3){buf.AddRange (iSingle);Info|=128;}
    else {buf.AddRange (iSingle);Info|=192;}
    if (i==GroupVector.Count) {buf[j]=Info;break;}
    
    buf[j]=Info;               
   } // for  (long parts)
   
  } // foreach (short or/and long parts)
  
  int Len=buf.Count;
  if (Len<0x7f)//127
  {
   buf.Insert (0,(byte)(Len+1));
  }
  else if (Len<0x7ffffd)//8388605
  {
   Len+=3;
   buf.Insert (0,(byte)((Len|0x800000)>>16));
   buf.Insert (1,(byte)(Len>>8));
   buf.Insert (2,(byte)(Len));
  }
  else throw new Exception ("E4");
  
  return buf.ToArray();
 }

 public static List<List<Single>> BAtoLstGroupVector(byte[] baVector)
 {
  // Reads the same framing as BAtoLstGroupId. Each float's kept bytes are padded with zeros at the
  // low end and reversed back into the order BitConverter.ToSingle reads, so the values come back
  // bit for bit.
  if (baVector==null) return null;
  
  List<List<Single>> lst=new List<List<Single>>();
  
  if (baVector.Length==0)return lst; // Not null
  
  int i=0;
  byte b=0;
  int n=0;
  int Count=baVector[n++];
  if ((Count&0x80)==0x80) {Count=(baVector[0]&0x7f)<<16;Count|=baVector[n++]<<8;Count|=baVector[n++];}
  
  for(; n<Count;)
  {
   var lstGroup=new List<Single>();
   
   int GroupCount=baVector[n++];
   if ((GroupCount&0x80) == 0x80) {GroupCount=(GroupCount&0x7f)<<8;GroupCount|=baVector[n++];}
   
   for(i=0;;)
   {
    // 1
    b=baVector[n++];
    if ( (b&3) == 00 )
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse((new byte[]{baVector[n++],0,0,0,})),0));}
    else if ( (b&3) ==01)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],0,0,}),0));}
    else if ( (b&3) ==02)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],0,}),0));}
    else {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],baVector[n++],}),0));}
    if ((++i)==GroupCount) break;
    
    // 2
    if ( (b&0x0c) == 0x00 )
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],0,0,0,}),0));}
    else if ( (b&0x0c) ==0x04)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],0,0,}),0));}
    else if ( (b&0x0c) ==0x08)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],0,}),0));}
    else {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],baVector[n++],}),0));}
    if ((++i)==GroupCount) break;
    
    // 3
    if ( (b&0x30) == 00 )
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],0,0,0,}),0));}
    else if ( (b&0x30) ==0x10)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],0,0,}),0));}
    else if ( (b&0x30) ==0x20)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],0,}),0));}
    else {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],baVector[n++],}),0));}
    if ((++i)==GroupCount) break;
    
    // 4
    if ( (b&0xc0) == 00 )
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],0,0,0,}),0));}
    else if ( (b&0xc0) ==0x40)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],0,0,}),0));}
    else if ( (b&0xc0) ==0x80)
    {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],0,}),0));}
    else {lstGroup.Add(BitConverter.ToSingle (ACL.Reverse(new byte[]{baVector[n++],baVector[n++],baVector[n++],baVector[n++],}),0));}
    if ((++i)==GroupCount) break;
    
   } // for  (long parts) 
   
   lst.Add(lstGroup);
   
  } // for (short or/and long parts)
      
  return lst;
 }
 
 public static string GroupVectorToStr(List<Single> GroupVector)
 {
  string Ge=null;
  if(GroupVector==null) return Ge;

  // Values are joined in current-culture number format, separated by ';'. A null or empty list
  // gives null.
  foreach (Single gg in GroupVector){Ge+=Convert.ToString (gg)+";";}
  
  if(Ge!=null)return Ge.TrimEnd(';');
  return Ge;
 }
 
 public static string LstGroupVectorToStr(List<List<Single>> LstGroupVector)
 {
  string Ge=null;
  if(LstGroupVector==null) return Ge;
  
  foreach(List<Single> GroupVector in LstGroupVector)
  {Ge+=GroupVectorToStr (GroupVector)+"/";}
  
  if(Ge!=null)return Ge.TrimEnd('/');
  return Ge;
 }
 

 #endregion list ba conversion
 
 #region Reverse
 
 public static byte[] Reverse(byte[] ba)
 {
  // Returns a reversed copy; the input array is left unchanged.
  List<byte> lst=new List<byte>(ba);
  lst.Reverse ();
  return lst.ToArray();
 }
 
 public static byte[] Trim(byte[] ba)
 {
  // Always returns two to four bytes. Null or empty input gives two zero bytes, longer input is
  // cut to its first four, and a single byte is padded to two. Four bytes lose the last byte when
  // it is zero, and then the third as well when that is zero too. Zeros elsewhere are kept, so 3F
  // 80 00 00 becomes 3F 80 but 3F 00 80 00 becomes 3F 00 80.
  if (ba==null || ba.Length==0) return new byte[2];
  if (ba.Length>4) ba=new byte[]{ba[0],ba[1],ba[2],ba[3]};;
  if (ba.Length==1) return new byte[] {ba[0],0};
  if (ba.Length==2) return new byte[] {ba[0],ba[1]};
  if(ba.Length==3) ba =new byte[4]{ba[0],ba[1],ba[2],0};
  
  List<byte> lst=new List<byte>(ba);
  
  if (lst[3]==0){lst.RemoveAt(3);
  if (lst[2]==0)lst.RemoveAt(2);}
  
  
  return lst.ToArray();
 }
 
 #endregion Reverse
#endregion Static procedure
  
}
