/*
 * Keeps a repository in one CKBL. Root entry 0 holds the name, type, note, a mode string, a hex
 * counter for the next content id and, in its b, a serialized content store. Each theme is a child
 * entry of type "T" whose b holds a serialized associate store. Both stores are byte prefix trees:
 * content goes in by splitting nodes at the first differing byte and gets a numeric id in l, while
 * associate keys carry lists of id groups. Writes edit the stores either through CKBL positions or
 * as ACL trees unpacked with ToAC, then write them and the advanced counter back; searches map a
 * key, exact or as a prefix mask, to its id groups and resolve each id through two sorted caches
 * that content writes clear.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Each public member takes the busy flag and then calls only underscore-prefixed private methods.
/// The flag is not reentrant, so a public member that called another public member on the same
/// instance would wait forever in SetBusy.
/// </summary>
public sealed class RCCL : IDisposable
{
	/// <summary>
	/// These three modes are passed to the CKBL constructor for the repository, the content store
	/// and each theme store, and the creating constructor records all three as hex text in k.
	/// </summary>
	private const byte modeRepository = 0xFE;
	private const byte modeCrypt = 0xC2;
	/// <summary>
	/// Longest byte run one content node holds. Longer content becomes a chain of nodes with the id
	/// only on the last, e.g. 20000 bytes → 8192, 8192, 3616.
	/// </summary>
	private const int maxLenCrypt = 8192;
	private const byte modeAssociate = 0x0A;
	/// <summary>
	/// Same chunking for associate keys: a 150-byte key becomes nodes of 64, 64 and 22 bytes, and
	/// only the last carries the group lists.
	/// </summary>
	private const int maxLenAssociate = 64;

	/// <summary>
	/// Position 0 is the root entry that holds the metadata, the id counter in l and the content
	/// store in b; themes are added under position 0.
	/// </summary>
	private CKBL ckbRCC;
	/// <summary>
	/// Sorted (l, p) pairs for every content node that has an id. Built on first need by the CKBL
	/// search path and set to null by every content write, so the next lookup rebuilds it.
	/// </summary>
	private ACL CLstIdCrypt;
	/// <summary>
	/// Sorted (l, full byte path) pairs for every content node with an id. Used by the ACL paths
	/// and GetContent, and cleared by writes like CLstIdCrypt.
	/// </summary>
	private ACL CLstContentCrypt;
	public object Tag;

	/// <summary>
	/// locker guards only the test-and-set of fBusy in SetBusy.
	/// </summary>
	private object locker = new object ();
	private bool fBusy = false;

	#region CreateObj
	/// <summary>
	/// New repository root. k becomes "c2,a,fe" from the three modes, l starts the id counter at
	/// hex "000001", and b holds a fresh CKBL in crypt mode seeded from a one-zero-byte ACL, which
	/// later writes reopen with Read_b_asCKBL(0).
	/// </summary>
	public RCCL (string name, string note) // new
	{
		ACL attr = new ACL ();
		attr.text = name;
		attr.t = "RCCL";
		attr.n = note;
                
		attr.k = Convert.ToString (modeCrypt, 16)
		+ ","
		+ Convert.ToString (modeAssociate, 16)
		+ ","
		+ Convert.ToString (modeRepository, 16);
		attr.l = "000001";
		attr.b = new CKBL (new ACL{ b = new byte[1] { 0 } }, modeCrypt).ToCKB ();
		ckbRCC = new CKBL (attr, modeRepository);
	}

	/// <summary>
	/// Reopens a repository; the root layout is taken to be the one the first constructor writes.
	/// </summary>
	public RCCL (AStream As) // open
	{
		ckbRCC = new CKBL (As);
	}

	public RCCL (byte[] ba) // open
	{
		ckbRCC = new CKBL (ba);
	}

	#endregion

	/// <summary>
	/// The five getters return the class constants and, unlike the other public members, do not
	/// take the busy flag.
	/// </summary>
	public byte ModeRepository ()
	{
		return modeRepository;
	}

	public byte ModeCrypt ()
	{
		return modeCrypt;
	}

	public byte ModeAssociate ()
	{
		return modeAssociate;
	}

	public int MaxLenCrypt ()
	{
		return maxLenCrypt;
	}

	public int MaxLenAssociate ()
	{
		return maxLenAssociate;
	}

	/// <summary>
	/// Each property takes the busy flag and reads one field of root entry 0. On failure it throws
	/// a new plain Exception whose message is its code, a newline and the inner message; the inner
	/// exception's type and stack are not kept.
	/// </summary>
	public string Name {
		get {
			try {
				SetBusy ();
				return _Name ();
			} catch (Exception ex) {
				throw new Exception ("E7e\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Name ()
	{
		return ckbRCC.Read_text (0);
	}

	public string Type {
		get {
			try {
				SetBusy ();
				return _Type ();
			} catch (Exception ex) {
				throw new Exception ("E7f\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Type ()
	{
		return ckbRCC.Read_t (0);
	}

	public string Note {
		get {
			try {
				SetBusy ();
				return _Note ();
			} catch (Exception ex) {
				throw new Exception ("E80\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Note ()
	{
		return ckbRCC.Read_n (0);
	}

	public string Mode {
		get {
			try {
				SetBusy ();
				return _Mode ();
			} catch (Exception ex) {
				throw new Exception ("Ed6\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Mode ()
	{
		// The creating constructor writes k as a comma-separated hex list, e.g. "c2,a,fe". The
		// as-cast yields null if Read_k returns anything that is not a string.
		return ckbRCC.Read_k (0) as string;
	}

	public string Label {
		get {
			try {
				SetBusy ();
				return _Label ();
			} catch (Exception ex) {
				throw new Exception ("E81\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Label ()
	{
		// l of the root is the next-id counter in hex, the same value the content writers read and
		// advance.
		return ckbRCC.Read_l (0) as string;
	}

	public string Length {
		get {
			try {
				SetBusy ();
				return _Length ();
			} catch (Exception ex) {
				throw new Exception ("E82\n" + ex.Message);
			} finally {
				ResetBusy ();
			}
		}
	}

	private string _Length ()
	{
		return ckbRCC.Length ().ToString ();
	}

	#region ToCKB, GetCrypt

	public byte[] ToCKB ()
	{
		try {
			SetBusy ();
			return ckbRCC.ToCKB ();
		} catch (Exception ex) {
			throw new Exception ("E83\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Returns the raw b of the root, the serialized content store that all themes share.
	/// </summary>
	public byte[] GetCrypt ()
	{
		try {
			SetBusy ();
			return ckbRCC.Read_b (0);
		} catch (Exception ex) {
			throw new Exception ("E84\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	#endregion

	public ACL LstTheme ()
	{
		try {
			SetBusy ();
			return _LstTheme ();
		} catch (Exception ex) {
			throw new Exception ("E85\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// A null theme is rejected. A theme that already exists is left as it is, with no error.
	/// </summary>
	public void AddTheme (string theme, string note)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("E93");
			}
			_AddTheme (theme, note);
		} catch (Exception ex) {
			throw new Exception ("E86\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// An unknown theme name is ignored.
	/// </summary>
	public void DeleteTheme (string theme)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("E94");
			}
			_DeleteTheme (theme);
		} catch (Exception ex) {
			throw new Exception ("E87\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Only new_theme is checked for null; a null or unknown old_theme makes the lookup miss and
	/// nothing changes.
	/// </summary>
	public void RenameTheme (string old_theme, string new_theme)
	{
		try {
			SetBusy ();
			if (new_theme == null) {
				throw new Exception ("E95");
			}
			_RenameTheme (old_theme, new_theme);
		} catch (Exception ex) {
			throw new Exception ("E88\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	public void RenameTheme (string old_theme, string new_theme, string new_note)
	{
		try {
			SetBusy ();
			if (new_theme == null) {
				throw new Exception ("E96");
			}
			_RenameTheme (old_theme, new_theme, new_note);
		} catch (Exception ex) {
			throw new Exception ("E89\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	public ACL GetTheme (string theme)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("E97");
			}
			return _GetTheme (theme);
		} catch (Exception ex) {
			throw new Exception ("E8a\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	#region Theme

	private ACL _LstTheme ()
	{
		return ckbRCC.GetLstCwithout_b (0);
	}

	/// <summary>
	/// A new theme gets an empty associate store, built like the content store in the constructor
	/// but in associate mode.
	/// </summary>
	private void _AddTheme (string theme, string note)
	{
		if (ckbRCC.GetPosByTextType (0, theme, "T") == -1) {
			ACL attr = new ACL ();
			attr.text = theme;
			attr.t = "T";
			attr.n = note;
			attr.b = new CKBL (new ACL{ b = new byte[1] { 0 } }, modeAssociate).ToCKB ();
			ckbRCC.Add (attr, 0);
		}
	}

	private void _DeleteTheme (string theme)
	{
		long pos_theme = ckbRCC.GetPosByTextType (0, theme, "T");
		if (pos_theme != -1) {
			ckbRCC.Delete (0, pos_theme);
		}
	}

	/// <summary>
	/// Rename is delete plus re-add. The store bytes and old note are read first because Delete
	/// removes the entry, and the renamed theme is added to the root again, so its position can
	/// change.
	/// </summary>
	private void _RenameTheme (string old_theme, string new_theme)
	{
		long pos_theme = ckbRCC.GetPosByTextType (0, old_theme, "T");
		if (pos_theme != -1) {
			byte[] byte_theme = ckbRCC.Read_b (pos_theme);
			string note_theme = ckbRCC.Read_n (pos_theme);
			ckbRCC.Delete (0, pos_theme);
			ckbRCC.Add (new ACL {
				text = new_theme,
				t = "T",
				n = note_theme,
				b = byte_theme
			}, 0);
		}
	}

	/// <summary>
	/// Same as above, except the note is replaced by new_note, which may be null.
	/// </summary>
	private void _RenameTheme (string old_theme, string new_theme, string new_note)
	{
		long pos_theme = ckbRCC.GetPosByTextType (0, old_theme, "T");
		if (pos_theme != -1) {
			byte[] byte_theme = ckbRCC.Read_b (pos_theme);
			ckbRCC.Delete (0, pos_theme);
			ckbRCC.Add (new ACL {
				text = new_theme,
				t = "T",
				n = new_note,
				b = byte_theme
			}, 0);
		}
	}

	private ACL _GetTheme (string theme)
	{
		return ckbRCC.GetByTextType (0, theme, "T");
	}

	private long _GetPosTheme (string theme)
	{
		return ckbRCC.GetPosByTextType (0, theme, "T");
	}

	#endregion

	#region Associate, Content

	/// <summary>
	/// n picks the write path: null edits the stores through CKBL positions, and "ACL" unpacks them
	/// into in-memory trees. Any other n does nothing and raises no error. The l fields of CLst's A
	/// and GC entries are filled with the resulting ids.
	/// </summary>
	public void AssociateGroupContent (ACL CLst)
	{
		try {
			SetBusy ();
			if (CLst.text == null) {
				throw new Exception ("E98");
			}
			if (CLst.n == null) {
				_AssociateGroupContent (CLst);
			} else if ((CLst.n as string) == "ACL") {
				_AssociateGroupContent_ACL (CLst);
			}
		} catch (Exception ex) {
			throw new Exception ("E8b\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Adds keys using the group lists the caller already placed in each A's l, without touching
	/// the content store.
	/// </summary>
	public void AddAssociate (ACL CLst)
	{
		try {
			SetBusy ();
			if (CLst.text == null) {
				throw new Exception ("E99");
			}
			_AddAssociate (CLst);
		} catch (Exception ex) {
			throw new Exception ("E8c\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Stores each C of CLst as content and writes the flat list of their ids into CLst.l. Here
	/// single bytes get ordinary counter ids, because u is 0.
	/// </summary>
	public void AddToCrypt (ACL CLst)
	{
		try {
			SetBusy ();
			_AddToCrypt (CLst);
		} catch (Exception ex) {
			throw new Exception ("E8d\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Clears both caches because ids are about to change. For every A it adds each C under each
	/// GC, collecting ids into GCn, passes GCn to ACL.AddGroupId for An, and stores the A key with
	/// An in the theme. The theme store, the counter and the content store are written back after
	/// the loop.
	/// </summary>
	private void _AssociateGroupContent (ACL CLst)
	{
		long pos_theme = _GetPosTheme (CLst.text);
		if (pos_theme == -1) {
			throw new Exception ("E9a");
		}
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		CKBL CC = ckbRCC.Read_b_asCKBL (0);
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		// The counter is stored as hex text, e.g. "00001a" → 26.
		uint id = Convert.ToUInt32 (ckbRCC.Read_l (0) as string, 16);
		foreach (ACL a in CLst.LstContent("A")) { // alt_word
			List<List<uint>> An = new List<List<uint>> ();
			foreach (ACL gc in a.LstContent("GC")) {
				List<uint> GCn = new List<uint> ();
				foreach (ACL c in gc.LstContent ("C")) {
					if (c.b == null || c.b.Length == 0) {
						throw new Exception ("E9b");
					}
					uint u = 0;
					// One-byte content gets a special id: the byte in the top 8 bits and
					// 0x00FFFFFF below, e.g. 0x41 → 0x41FFFFFF. Every such value is above
					// 0x00FFFFFE, which is how the lookups recognise it and return the byte
					// without reading the store; byte 0 gives 0x00FFFFFF, still above.
					if (c.b.Length == 1) {
						u = ((uint)c.b [0]) << 24 | 0x00FFFFFF;
					}
					// A fresh List copy is passed because _AddContent consumes it with
					// RemoveRange.
					_AddContent (0, new List<byte> (c.b), GCn, ref id, u, CC);
				}
				gc.l = GCn;
				ACL.AddGroupId (An, GCn);
			}
			_AddAssociate (0, new List<byte> (a.b), An, ckbTheme);
			a.l = An;
		}
		ckbRCC.RewriteCb (pos_theme, ckbTheme.ToCKB ());
		// Writes the advanced counter back, padded to at least six hex digits, e.g. 300 →
		// "00012c".
		ckbRCC.RewriteCl (0, Convert.ToString (id, 16).PadLeft (6, '0'));
		ckbRCC.RewriteCb (0, CC.ToCKB ());
	}

	private void _AddAssociate (ACL CLst)
	{
		long pos_theme = _GetPosTheme (CLst.text);
		if (pos_theme == -1) {
			throw new Exception ("E9c");
		}
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		foreach (ACL alt_word in CLst.LstContent("A")) { // alt_word
			if (alt_word.b == null || alt_word.b.Length == 0) {
				throw new Exception ("E9d");
			}
			// alt_word.l is cast with as, so anything that is not a List<List<uint>> becomes null,
			// and the key is then stored or found without group lists.
			_AddAssociate (0, new List<byte> (alt_word.b), alt_word.l as List<List<uint>>, ckbTheme);
		}
		ckbRCC.RewriteCb (pos_theme, ckbTheme.ToCKB ());
	}

	private void _AddToCrypt (ACL CLst)
	{
		CKBL CC = ckbRCC.Read_b_asCKBL (0);
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		List<uint> GroupId = new List<uint> ();
		uint id = Convert.ToUInt32 (ckbRCC.Read_l (0) as string, 16);
		foreach (ACL c in CLst.LstContent("C")) {
			if (c.b == null || c.b.Length == 0) {
				throw new Exception ("E9e");
			}
			_AddContent (0, new List<byte> (c.b), GroupId, ref id, 0, CC);
		}
		ckbRCC.RewriteCl (0, Convert.ToString (id, 16).PadLeft (6, '0'));
		ckbRCC.RewriteCb (0, CC.ToCKB ());
		CLst.l = GroupId;
	}

	/// <summary>
	/// Inserts associate under position p. It takes the child whose first byte matches and compares
	/// its bytes. Identical bytes merge LstGroupId into that node, a node that is a prefix of the
	/// key makes the method recurse with the rest of the key, and a key that is a prefix of the
	/// node leaves the tail in the node and inserts the key with its lists. Otherwise the node is
	/// split at the first mismatch and the remainder is added. Returns the position that gets the
	/// lists.
	/// </summary>
	private long _AddAssociate (long p, List<byte> associate, List<List<uint>> LstGroupId, CKBL ckb)
	{
		if (associate == null || associate.Count == 0) {
			return p;
		}
		foreach (ACL C in ckb.GetLstCbshort(p).LstC) {
			if (C.b [0] == associate [0]) { // alt_word
				ACL attr = ckb.ReadAttr (C.p);
				// count ends as the number of leading bytes shared with the node, and that number
				// is the split point.
				int count = 0;
				bool fEqual = true;
				List<byte> lb = new List<byte> (attr.b);
				if (lb.Count == associate.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						// A null LstGroupId leaves an existing key unchanged.
						if (attr.l == null) {
							if (LstGroupId != null) {
								ckb.RewriteCl (attr.p, LstGroupId);
							}
						} else {
							if (LstGroupId != null) {
								ckb.RewriteCl (attr.p, ACL.AddLstGroupId (attr.l as List<List<uint>>, LstGroupId));
							}
						}
						return attr.p;
					}
				} else if (lb.Count < associate.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						associate.RemoveRange (0, count);
						return _AddAssociate (attr.p, associate, LstGroupId, ckb);
					}
				} else {
					for (int i = 0; i < associate.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						// The key is a proper prefix of the node. The node keeps lb[count..] and
						// the key is inserted with its lists at the node's position, e.g. node
						// "abcd" and key "ab" leave "cd" and insert "ab".
						ckb.RewriteCb (attr.p, lb.GetRange (count, lb.Count - count).ToArray ());
						ckb.Insert (new ACL {
							b = associate.ToArray (),
							l = LstGroupId
						}, attr.p);
						return attr.p;
					}
				}
				// Reached on a mismatch at byte count. For example, node "abc" and key "abd" give
				// count 2: the node keeps "c", the shared "ab" is inserted without lists, and "d"
				// stays in associate for the code below to add from attr.p.
				ckb.RewriteCb (attr.p, lb.GetRange (count, lb.Count - count).ToArray ());
				ckb.Insert (new ACL {
					b = associate.GetRange (0, count).ToArray (),
				}, attr.p);
				associate.RemoveRange (0, count);
				p = attr.p;
				break;
			}
		}

		// The remaining bytes are added as a chain, and each Add returns the position that the
		// next chunk goes under.
		while (associate.Count > maxLenAssociate) {
			p = ckb.Add (new ACL {
				b = associate.GetRange (0, maxLenAssociate).ToArray ()
			}, p);
			associate.RemoveRange (0, maxLenAssociate);
		}
		return ckb.Add (new ACL {
			b = associate.ToArray (),
			l = LstGroupId
		}, p);
	}

	/// <summary>
	/// Same insertion as _AddAssociate, but each stored content ends in a node with a numeric id in
	/// l. That id, or u when u is nonzero, is appended to GroupId. id is the shared counter,
	/// advanced through ref whenever a node takes a new id.
	/// </summary>
	private long _AddContent (long p, List<byte> content, List<uint> GroupId, ref uint id, uint u, CKBL ckb)
	{
		if (content == null || content.Count == 0) {
			return p;
		}
		foreach (ACL C in ckb.GetLstCbshort(p).LstC) {
			if (C.b [0] == content [0]) {
				ACL attr = ckb.ReadAttr (C.p);
				int count = 0;
				bool fEqual = true;
				List<byte> lb = new List<byte> (attr.b);
				if (lb.Count == content.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						// The content already exists as an inner node without an id, so the node
						// takes the counter id now even when u is nonzero. GroupId gets u in that
						// case.
						if (attr.l == null) {
							if (u != 0) {
								GroupId.Add (u);
							} else {
								GroupId.Add (id);
							}
							ckb.RewriteCl (attr.p, id++);
						} else {
							if (u != 0) {
								GroupId.Add (u);
							} else {
								// An existing id is reused, so identical content in different
								// groups resolves to one node.
								GroupId.Add ((uint)attr.l);
							}
						}
						return attr.p;
					}
				} else if (lb.Count < content.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						content.RemoveRange (0, count);
						return _AddContent (attr.p, content, GroupId, ref id, 0, ckb);
					}
				} else {
					for (int i = 0; i < content.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						// The content is a prefix of an existing node. The node keeps its tail,
						// and the content is inserted with a new id that also goes into GroupId.
						ckb.RewriteCb (attr.p, lb.GetRange (count, lb.Count - count).ToArray ());
						ckb.Insert (new ACL {
							b = content.ToArray (),
							l = id
						}, attr.p);
						GroupId.Add (id++);
						return attr.p;
					}
				}
				ckb.RewriteCb (attr.p, lb.GetRange (count, lb.Count - count).ToArray ());
				ckb.Insert (new ACL {
					b = content.GetRange (0, count).ToArray (),
				}, attr.p);
				content.RemoveRange (0, count);
				p = attr.p;
				break;
			}
		}

		while (content.Count > maxLenCrypt) {
			p = ckb.Add (new ACL {
				b = content.GetRange (0, maxLenCrypt).ToArray ()
			}, p);
			content.RemoveRange (0, maxLenCrypt);
		}
		// Both branches store the next counter id in the new node. Only the value added to GroupId
		// differs: u for one-byte content, the node id otherwise.
		if (u != 0) {
			GroupId.Add (u);
			return ckb.Add (new ACL {
				b = content.ToArray (),
				l = id++
			}, p);
		} else {
			GroupId.Add (id);
			return ckb.Add (new ACL {
				b = content.ToArray (),
				l = id++
			}, p);
		}
	}

	/// <summary>
	/// Same result as _AssociateGroupContent, but both stores are unpacked with ToAC, edited in
	/// memory by the _ACL helpers, and packed again with new CKBL(..., mode), so each call rewrites
	/// both stores whole.
	/// </summary>
	private void _AssociateGroupContent_ACL (ACL CLst)
	{
		long pos_theme = _GetPosTheme (CLst.text);
		if (pos_theme == -1) {
			throw new Exception ("E9f");
		}
		ACL AssociateTheme = ckbRCC.Read_b_asCKBL (pos_theme).ToAC ();
		ACL Content = ckbRCC.Read_b_asCKBL (0).ToAC ();
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		uint id = Convert.ToUInt32 (ckbRCC.Read_l (0) as string, 16);
		foreach (ACL a in CLst.LstContent("A")) {
			List<List<uint>> An = new List<List<uint>> ();
			foreach (ACL gc in a.LstContent("GC")) {
				List<uint> GCn = new List<uint> ();
				foreach (ACL c in gc.LstContent("C")) {
					if (c.b == null || c.b.Length == 0) {
						throw new Exception ("Ea0");
					}
					uint u = 0;
					if (c.b.Length == 1) {
						u = ((uint)c.b [0]) << 24 | 0x00FFFFFF;
					}
					_AddContent_ACL (Content, new List<byte> (c.b), GCn, ref id, u);
				}
				gc.l = GCn;
				ACL.AddGroupId (An, GCn);
			}
			_AddAssociate_ACL (AssociateTheme, new List<byte> (a.b), An);
			a.l = An;
		}
		ckbRCC.RewriteCb (pos_theme, new CKBL (AssociateTheme, modeAssociate).ToCKB ());
		ckbRCC.RewriteCl (0, Convert.ToString (id, 16).PadLeft (6, '0'));
		ckbRCC.RewriteCb (0, new CKBL (Content, modeCrypt).ToCKB ());
	}

	/// <summary>
	/// In-memory form of _AddAssociate. A node is split by turning it into the shared prefix and
	/// attaching a new node that holds the tail bytes and the old l. Returns the node that carries
	/// LstGroupId.
	/// </summary>
	private ACL _AddAssociate_ACL (ACL C, List<byte> associate, List<List<uint>> LstGroupId)
	{
		if (associate == null || associate.Count == 0) {
			return C;
		}
		foreach (var ca in C.LstC) {
			if (ca.b [0] == associate [0]) { // alt_word
				int count = 0;
				bool fEqual = true;
				ACL tmp;
				List<byte> lb = new List<byte> (ca.b);
				if (lb.Count == associate.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						if (ca.l == null) {
							if (LstGroupId != null) {
								ca.l = LstGroupId;
							}
						} else {
							if (LstGroupId != null) {
								ca.l = ACL.AddLstGroupId (ca.l as List<List<uint>>, LstGroupId);
							}
						}
						return ca;
					}
				} else if (lb.Count < associate.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						associate.RemoveRange (0, count);
						return _AddAssociate_ACL (ca, associate, LstGroupId);
					}
				} else {
					for (int i = 0; i < associate.Count; i++) {
						if (associate [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					// The key is a proper prefix of ca. ca becomes the key with LstGroupId, and
					// the tail goes to tmp, e.g. ca "abcd" and key "ab" → ca "ab", tmp "cd".
					if (fEqual) {
						tmp = new ACL {
							b = lb.GetRange (count, lb.Count - count).ToArray (),
							l = ca.l,
							LstC = ca.LstC
						};
						ca.b = associate.ToArray ();
						ca.l = LstGroupId;
						ca.LstC.Clear ();
						ca.C = tmp;
						return ca;
					}
				}
				// Mismatch split. For example, ca "abc" and key "abd" give count 2: ca becomes
				// "ab" with l null, tmp holds "c" and the old l, and "d" is added under ca below.
				tmp = new ACL {
					b = lb.GetRange (count, lb.Count - count).ToArray (),
					l = ca.l,
					LstC = ca.LstC
				};
				ca.b = associate.GetRange (0, count).ToArray ();
				ca.l = null;
				ca.LstC.Clear ();
				ca.C = tmp;
				associate.RemoveRange (0, count);
				C = ca;
				break;
			}
		}

		// C now points at the node to extend, and each chunk is attached under the previous one.
		while (associate.Count > maxLenAssociate) {
			ACL tmp = new ACL {
				b = associate.GetRange (0, maxLenAssociate).ToArray ()
			};
			C.C = tmp;
			C = tmp;
			associate.RemoveRange (0, maxLenAssociate);
		}
		ACL ACL_AddAssociate = new ACL {
			b = associate.ToArray (),
			l = LstGroupId
		};
		C.C = ACL_AddAssociate;
		return ACL_AddAssociate;
	}

	/// <summary>
	/// In-memory form of _AddContent, with the same id and GroupId rules, working on ACL nodes.
	/// </summary>
	private ACL _AddContent_ACL (ACL C, List<byte> content, List<uint> GroupId, ref uint id, uint u)
	{
		if (content == null || content.Count == 0) {
			return C;
		}
		foreach (var cc in C.LstC) {
			if (cc.b [0] == content [0]) {
				int count = 0;
				bool fEqual = true;
				ACL tmp;
				List<byte> lb = new List<byte> (cc.b);
				if (lb.Count == content.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						if (cc.l == null) {
							if (u != 0) {
								GroupId.Add (u);
							} else {
								GroupId.Add (id);
							}
							cc.l = id++;
						} else {
							if (u != 0) {
								GroupId.Add (u);
							} else {
								GroupId.Add ((uint)cc.l);
							}
						}
						return cc;
					}
				} else if (lb.Count < content.Count) {
					for (int i = 0; i < lb.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						content.RemoveRange (0, count);
						// u is reset to 0 here. A nonzero u comes only with one-byte content,
						// which can never be longer than a node whose first byte matched, so this
						// branch never sees it.
						return _AddContent_ACL (cc, content, GroupId, ref id, 0);
					}
				} else {
					for (int i = 0; i < content.Count; i++) {
						if (content [i] != lb [i]) {
							fEqual = false;
							break;
						}
						count++;
					}
					if (fEqual) {
						tmp = new ACL {
							b = lb.GetRange (count, lb.Count - count).ToArray (),
							l = cc.l,
							LstC = cc.LstC
						};
						cc.b = content.ToArray ();
						// The new node takes the current id, GroupId records the same value, and
						// then the counter moves on.
						cc.l = id;
						cc.LstC.Clear ();
						cc.C = tmp;
						GroupId.Add (id++);
						return cc;
					}
				}
				tmp = new ACL {
					b = lb.GetRange (count, lb.Count - count).ToArray (),
					l = cc.l,
					LstC = cc.LstC
				};
				cc.b = content.GetRange (0, count).ToArray ();
				cc.l = null;
				cc.LstC.Clear ();
				cc.C = tmp;
				content.RemoveRange (0, count);
				C = cc;
				break;
			}
		}

		while (content.Count > maxLenCrypt) {
			ACL tmp = new ACL {
				b = content.GetRange (0, maxLenCrypt).ToArray ()
			};
			C.C = tmp;
			C = tmp;
			content.RemoveRange (0, maxLenCrypt);
		}
		if (u != 0) {
			GroupId.Add (u);
			ACL C_ACL = new ACL {
				b = content.ToArray (),
				l = id++
			};
			C.C = C_ACL;
			return C_ACL;
		} else {
			GroupId.Add (id);
			ACL C_ACL = new ACL {
				b = content.ToArray (),
				l = id++
			};
			C.C = C_ACL;
			return C_ACL;
		}
	}

	#endregion

	#region Search

	/// <summary>
	/// n selects the search. "mask" and "maskACL" match keys by prefix, and "ACL" and "maskACL" use
	/// unpacked ACL trees; any other value, null included, does an exact search through CKBL
	/// positions. Each entry of CLst.LstC is one key, and keys that miss are skipped.
	/// </summary>
	public ACL SearchGroupContent (ACL CLst)
	{
		try {
			SetBusy ();
			if (CLst.text == null) {
				throw new Exception ("Ea1");
			}
			if ((CLst.n as string) == "mask") { // mask
				return _SearchGroupContent (CLst, true);
			} else if ((CLst.n as string) == "ACL") { // ACL (no mask)
				return _SearchGroupContent_ACL (CLst, false);
			} else if ((CLst.n as string) == "maskACL") { // ACL (mask)
				return _SearchGroupContent_ACL (CLst, true);
			} else { // no_mask
				return _SearchGroupContent (CLst, false);
			}
		} catch (Exception ex) {
			throw new Exception ("E8e\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// The result has one child per matched key, or several for a mask. Each child holds, per
	/// stored id group, a GC node whose children are the resolved content bytes in group order.
	/// </summary>
	private ACL _SearchGroupContent (ACL CLst, bool fMask)
	{
		long pos_theme = _GetPosTheme (CLst.text);
		if (pos_theme == -1) {
			throw new Exception ("Ea2");
		}
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		CKBL ckbContent = ckbRCC.Read_b_asCKBL (0);
		ACL CRet = new ACL ();
		ACL A_Content;
		foreach (ACL alt_word in CLst.LstC) { // alt_word
			if (fMask) { // mask
				// The mask lookup stops where the key ends, inside or at the end of a node, and n
				// carries the full path bytes, so "ca" matches a stored "cat".
				ACL posAssociate = _GetPosByMaskAssociate (0, alt_word.b, ckbTheme, new List<byte> ());
				if (posAssociate == null) { // alt_word miss
					continue;
				}
				ACL result = new ACL ();
				// The matched node is listed first with its full bytes, followed by its
				// descendants that have lists. Entries with a null l stay in the result but get no
				// content.
				result.C = new ACL {
					l = posAssociate.l,
					b = (posAssociate.n as List<byte>).ToArray ()
				};
				ckbTheme.GetAllLst_l (posAssociate.p, result, posAssociate.n as List<byte>);
				foreach (ACL a in result.LstC) { // maskAssociate
					A_Content = new ACL { b = a.b };
					if (a.l != null) {
						foreach (List<uint> GroupId in a.l as List<List<uint>>) {
							A_Content.C = _SearchByGroupId (GroupId, ckbContent);
						}
					}
					CRet.C = A_Content;
				}
			} else { // no_mask
				long posAssociate = _GetPosByAssociate (0, alt_word.b, ckbTheme);
				// -1 comes back when the key is absent or ends inside a node. A node found without
				// lists is treated as a miss too.
				object l = posAssociate == -1 ? null : ckbTheme.Read_l (posAssociate);
				if (l == null) { // alt_word miss -> No_Mask
					continue;
				}
				A_Content = new ACL { b = alt_word.b };
				foreach (List<uint> GroupId in l as List<List<uint>>) {
					A_Content.C = _SearchByGroupId (GroupId, ckbContent);
				}
				CRet.C = A_Content;
			}
		}
		return CRet;
	}

	private ACL _SearchGroupContent_ACL (ACL CLst, bool fMask)
	{
		long pos_theme = _GetPosTheme (CLst.text);
		if (pos_theme == -1) {
			throw new Exception ("Ea3");
		}
		ACL ackbTheme = ckbRCC.Read_b_asCKBL (pos_theme).ToAC ();
		ACL ackbContent = ckbRCC.Read_b_asCKBL (0).ToAC ();
		ACL CRet = new ACL ();
		ACL A_Content;
		foreach (ACL alt_word in CLst.LstC) {
			if (fMask) { // mask
				ACL posAssociate = _GetByMaskAssociate (ackbTheme, alt_word.b, new List<byte> ());
				if (posAssociate == null) { // alt_word miss
					continue;
				}
				ACL result = new ACL ();
				result.C = new ACL {
					l = posAssociate.l,
					b = (posAssociate.n as List<byte>).ToArray ()
				};
				_GetAllLst_l (posAssociate, result, posAssociate.n as List<byte>);
				foreach (ACL a in result.LstC) {
					// mask_associate
					A_Content = new ACL { b = a.b };
					if (a.l != null) {
						foreach (List<uint> GroupId in a.l as List<List<uint>>) {
							A_Content.C = _SearchByGroupId (GroupId, ackbContent);
						}
					}
					CRet.C = A_Content;
				}
			} else { // no_mask
				// _GetByAssociate returns an empty ACL on a miss, so a null l covers both a miss
				// and a node without lists.
				ACL posAssociate = _GetByAssociate (ackbTheme, alt_word.b);
				if (posAssociate.l == null) {
					continue;
				}
				A_Content = new ACL { b = alt_word.b };
				foreach (List<uint> GroupId in posAssociate.l as List<List<uint>>) {
					A_Content.C = _SearchByGroupId (GroupId, ackbContent);
				}
				CRet.C = A_Content;
			}
		}
		return CRet;
	}

	public ACL GetAllAssociate (string theme)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("Ea4");
			}
			return _GetAllAssociate (theme);
		} catch (Exception ex) {
			throw new Exception ("E8f\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	public ACL GetAllContent ()
	{
		try {
			SetBusy ();
			return _GetAllContent ();
		} catch (Exception ex) {
			throw new Exception ("E90\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	public ACL GetAllAssociateContent (string theme, bool fACL)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("Ea5");
			}
			if (fACL) {
				return _GetAllAssociateContent_ACL (theme);
			}
			return _GetAllAssociateContent (theme);
		} catch (Exception ex) {
			throw new Exception ("E91\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// Ids above 0x00FFFFFE return their top byte, e.g. 0x41FFFFFF → { 0x41 }. An unknown ordinary
	/// id returns null.
	/// </summary>
	public byte[] GetContent (uint id)
	{
		try {
			SetBusy ();
			return _GetContent (id);
		} catch (Exception ex) {
			throw new Exception ("Ec1\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	/// <summary>
	/// The whole content store is unpacked on every call, but the id cache is built only once until
	/// the next content write.
	/// </summary>
	private byte[] _GetContent (uint id)
	{
		return _GetById (id, ckbRCC.Read_b_asCKBL (0).ToAC ());
	}

	/// <summary>
	/// The cache is built before the id is checked, so it is built even for a special id.
	/// </summary>
	private byte[] _GetById (uint id, ACL CC)
	{
		if (CLstContentCrypt == null) {
			CLstContentCrypt = new ACL ();
			_GetAllLst_l (CC, CLstContentCrypt, new List<byte> ());
			SortLstClAsInt (CLstContentCrypt);
		}
		if (id > 0x00FFFFFE) {
			// special_characters
			return new byte[] { (byte)(id >> 24) };
		} else {
			return _SearchContentInLstId (id);
		}
	}

	/// <summary>
	/// Lists every key in the theme that has lists, as its full bytes plus l, under an ACL tagged t
	/// "LstA".
	/// </summary>
	private ACL _GetAllAssociate (string theme)
	{
		long pos_theme = _GetPosTheme (theme);
		if (pos_theme == -1) {
			throw new Exception ("Ea6");
		}
		ACL result = new ACL {
			text = theme,
			t = "LstA"
		};
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		ckbTheme.GetAllLst_l (0, result, new List<byte> ());
		return result;
	}

	private ACL _GetAllContent ()
	{
		ACL result = new ACL {
			t = "LstC"
		};
		CKBL ckbContent = ckbRCC.Read_b_asCKBL (0);
		ckbContent.GetAllLst_l (0, result, new List<byte> ());
		return result;
	}

	/// <summary>
	/// Like _GetAllAssociate, but each key's groups are replaced by GC children of resolved content
	/// and its l is then set to null.
	/// </summary>
	private ACL _GetAllAssociateContent (string theme)
	{
		long pos_theme = _GetPosTheme (theme);
		if (pos_theme == -1) {
			throw new Exception ("Ea7");
		}
		ACL result = new ACL {
			text = theme,
			t = "LstAC"
		};
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		ckbTheme.GetAllLst_l (0, result, new List<byte> ());
		CKBL ckbContent = ckbRCC.Read_b_asCKBL (0);
		foreach (ACL alt_word in result.LstC) {
			foreach (List<uint> GroupId in alt_word.l as List<List<uint>>) {
				alt_word.C = _SearchByGroupId (GroupId, ckbContent);
			}
			alt_word.l = null;
		}
		return result;
	}

	private ACL _GetAllAssociateContent_ACL (string theme)
	{
		long pos_theme = _GetPosTheme (theme);
		if (pos_theme == -1) {
			throw new Exception ("Ea8");
		}
		ACL ackbTheme = ckbRCC.Read_b_asCKBL (pos_theme).ToAC ();
		ACL ackbContent = ckbRCC.Read_b_asCKBL (0).ToAC ();
		ACL result = new ACL {
			text = theme,
			t = "LstAC"
		};
		_GetAllLst_l (ackbTheme, result, new List<byte> ());
		foreach (ACL alt_word in result.LstC) {
			foreach (List<uint> GroupId in alt_word.l as List<List<uint>>) {
				alt_word.C = _SearchByGroupId (GroupId, ackbContent);
			}
			alt_word.l = null;
		}
		return result;
	}

	#endregion

	#region Sort

	/// <summary>
	/// Orders entries ascending by l. The early break in _SearchInLstId and _SearchContentInLstId
	/// depends on this order.
	/// </summary>
	private static ACL SortLstClAsInt (ACL C)
	{
		if (C.LstC.Count < 2) {
			return C;
		}
		C.LstC.Sort (delegate(ACL C1, ACL C2) {
			return Convert.ToInt32 ((uint)C1.l).CompareTo (Convert.ToInt32 ((uint)C2.l));
		});
		return C;
	}

	#endregion

	#region SearchEngine

	/// <summary>
	/// Exact lookup by positions: it follows the child whose first byte matches, removing that
	/// child's bytes from the key, and returns the node where the key ends exactly. It returns -1
	/// on a mismatch, when no child matches, or when the key ends inside a node, e.g. "ca" against
	/// node "cat". An empty key returns p.
	/// </summary>
	static long _GetPosByAssociate (long p, byte[] associate, CKBL ckb)
	{
		if (associate == null || associate.Length == 0) {
			return p;
		}
		foreach (ACL C in ckb.GetLstCbshort (p).LstC) {
			if (C.b [0] == associate [0]) { // alt_word
				byte[] b = ckb.Read_b (C.p);
				if (b.Length == associate.Length) {
					for (int i = 0; i < b.Length; i++) {
						if (associate [i] != b [i]) {
							return -1;
						}
					}
					return C.p;
				} else if (b.Length < associate.Length) {
					for (int i = 0; i < b.Length; i++) {
						if (associate [i] != b [i]) {
							return -1;
						}
					}
					byte[] tmp = new byte[associate.Length - b.Length];
					for (int i = 0; i < tmp.Length; i++) {
						tmp [i] = associate [i + b.Length];
					}
					return _GetPosByAssociate (C.p, tmp, ckb);
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Prefix lookup. It succeeds once the remaining key is covered by a node's bytes and returns
	/// that node's position, its l and, in n, LstByte extended with every byte on the path, e.g.
	/// "ca" against "cat" gives n "cat". An empty key returns p with no l, and null means no match.
	/// </summary>
	static ACL _GetPosByMaskAssociate (long p, byte[] associate, CKBL ckb, List<byte> LstByte)
	{
		if (associate == null || associate.Length == 0) {
			return new ACL {
				n = LstByte,
				p = p
			};
		}
		foreach (ACL C in ckb.GetLstCbshort (p).LstC) {
			if (C.b [0] == associate [0]) { // alt_word
				byte[] b = ckb.Read_b (C.p);
				if (b.Length >= associate.Length) {
					for (int i = 0; i < associate.Length; i++) {
						if (associate [i] != b [i]) {
							return null;
						}
					}
					LstByte.AddRange (b);
					return new ACL {
						n = LstByte,
						l = ckb.Read_l (C.p),
						p = C.p
					};
				} else if (b.Length < associate.Length) {
					for (int i = 0; i < b.Length; i++) {
						if (associate [i] != b [i]) {
							return null;
						}
					}
					byte[] tmp = new byte[associate.Length - b.Length];
					for (int i = 0; i < tmp.Length; i++) {
						tmp [i] = associate [i + b.Length];
					}
					LstByte.AddRange (b);
					return _GetPosByMaskAssociate (C.p, tmp, ckb, LstByte);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same exact-match rule as _GetPosByAssociate, applied to an ACL tree. A miss returns a new
	/// empty ACL; an empty key returns C itself.
	/// </summary>
	private static ACL _GetByAssociate (ACL C, byte[] associate)
	{
		if (associate == null || associate.Length == 0) {
			return C;
		}
		foreach (ACL ca in C.LstC) {
			if (ca.b [0] == associate [0]) { // alt_word
				if (ca.b.Length == associate.Length) {
					for (int i = 0; i < ca.b.Length; i++) {
						if (associate [i] != ca.b [i]) {
							return new ACL ();
						}
					}
					return ca;
				} else if (ca.b.Length < associate.Length) {
					for (int i = 0; i < ca.b.Length; i++) {
						if (associate [i] != ca.b [i]) {
							return new ACL ();
						}
					}
					byte[] tmp = new byte[associate.Length - ca.b.Length];
					for (int i = 0; i < tmp.Length; i++) {
						tmp [i] = associate [i + ca.b.Length];
					}
					return _GetByAssociate (ca, tmp);
				}
			}
		}
		return new ACL ();
	}

	/// <summary>
	/// Same prefix rule as _GetPosByMaskAssociate. It writes the path bytes into the n of the node
	/// it returns, which changes the tree it walks.
	/// </summary>
	private static ACL _GetByMaskAssociate (ACL C, byte[] associate, List<byte> LstByte)
	{
		if (associate == null || associate.Length == 0) {
			C.n = LstByte;
			return C;
		}
		foreach (ACL ca in C.LstC) {
			if (ca.b [0] == associate [0]) { // alt_word
				if (ca.b.Length >= associate.Length) {
					for (int i = 0; i < associate.Length; i++) {
						if (associate [i] != ca.b [i]) {
							return null;
						}
					}
					LstByte.AddRange (ca.b);
					ca.n = LstByte;
					return ca;
				} else if (ca.b.Length < associate.Length) {
					for (int i = 0; i < ca.b.Length; i++) {
						if (associate [i] != ca.b [i]) {
							return null;
						}
					}
					byte[] tmp = new byte[associate.Length - ca.b.Length];
					for (int i = 0; i < tmp.Length; i++) {
						tmp [i] = associate [i + ca.b.Length];
					}
					LstByte.AddRange (ca.b);
					return _GetByMaskAssociate (ca, tmp, LstByte);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first walk that adds one entry per node whose l is set, with b the concatenation of
	/// the bytes on the path, e.g. "ab" → child "c" with l 5 gives b "abc", l 5. Each child gets
	/// its own copy of the path, so siblings do not see each other's bytes.
	/// </summary>
	private static void _GetAllLst_l (ACL Croot, ACL CLstRet, List<byte> LstByte)
	{
		foreach (ACL C in Croot.LstC) {
			List<byte> LB = new List<byte> (LstByte);
			LB.AddRange (C.b);
			if (C.l != null) {
				CLstRet.C = new ACL {
					l = C.l,
					b = LB.ToArray ()
				};
			}
			_GetAllLst_l (C, CLstRet, LB);
		}
	}

	/// <summary>
	/// Rebuilds the full bytes of a node at pSearch by descending from p. At each level it takes
	/// the last child whose position is not above pSearch and appends its bytes, which relies on
	/// child positions ascending and each subtree lying before the next sibling. For example, with
	/// children at 10, 40, 90 and pSearch 55, 40 is chosen and the walk continues under it. A
	/// pSearch below every child, such as -1 from a failed lookup, returns the bytes gathered so
	/// far.
	/// </summary>
	private static byte[] _SearchByPos (long p, long pSearch, List<byte> LstByte, CKBL ckb)
	{
		List<long> LstPos = ckb.GetLstPos (p);
		if (LstPos [0] > pSearch) {
			return LstByte.ToArray ();
		}
		long pPrevious = LstPos [0];
		int count = 0;
		foreach (long pos in LstPos) {
			if (pos == pSearch) {
				LstByte.AddRange (ckb.Read_b (pos));
				return LstByte.ToArray ();
			} else if (pos > pSearch) {
				LstByte.AddRange (ckb.Read_b (pPrevious));
				return _SearchByPos (pPrevious, pSearch, LstByte, ckb);
			} else {
				if (LstPos.Count == ++count) {
					LstByte.AddRange (ckb.Read_b (pos));
					return _SearchByPos (pos, pSearch, LstByte, ckb);
				}
				pPrevious = pos;
			}
		}
		return LstByte.ToArray ();
	}

	/// <summary>
	/// Collects (l, p) for every node with an id below pos into CLstIdCrypt, which must already
	/// exist.
	/// </summary>
	void _CreateLstId (long pos, CKBL ckb)
	{
		ACL C = ckb.GetLst (pos);
		foreach (ACL c in C.LstC) {
			if (c.l != null) {
				CLstIdCrypt.LstC.Add (new ACL {
					l = c.l,
					p = c.p
				});
			}
			_CreateLstId (c.p, ckb);
		}
	}

	/// <summary>
	/// Needs CLstIdCrypt sorted by id. Above 50 entries it splits the list into ten bands of
	/// Count/10 and uses the first id of the next band to choose which band to scan. For example,
	/// 125 entries give div 12 and bands 0–11 through 96–107, with the last band 108–124 taking the
	/// remainder. Each scan stops at the first larger id, and -1 means not found.
	/// </summary>
	long _SearchInLstId (uint id)
	{
		if (CLstIdCrypt.LstC.Count > 50) {
			int div = CLstIdCrypt.LstC.Count / 10;
			if ((uint)CLstIdCrypt.LstC [div].l > id) {
				for (int i = 0; i < div; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 2].l > id) {
				for (int i = div; i < div * 2; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 3].l > id) {
				for (int i = div * 2; i < div * 3; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 4].l > id) {
				for (int i = div * 3; i < div * 4; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 5].l > id) {
				for (int i = div * 4; i < div * 5; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 6].l > id) {
				for (int i = div * 5; i < div * 6; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 7].l > id) {
				for (int i = div * 6; i < div * 7; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 8].l > id) {
				for (int i = div * 7; i < div * 8; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstIdCrypt.LstC [div * 9].l > id) {
				for (int i = div * 8; i < div * 9; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			} else {
				for (int i = div * 9; i < CLstIdCrypt.LstC.Count; i++) {
					if (id == (uint)CLstIdCrypt.LstC [i].l) {
						return CLstIdCrypt.LstC [i].p;
					}
					if (id < (uint)CLstIdCrypt.LstC [i].l) {
						break;
					}
				}
			}
		} else {
			foreach (ACL c in CLstIdCrypt.LstC) {
				if (id == (uint)c.l) {
					return c.p;
				}
				if (id < (uint)c.l) {
					break;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Same banded search over CLstContentCrypt, returning the stored full bytes, or null when the
	/// id is not found.
	/// </summary>
	byte[] _SearchContentInLstId (uint id)
	{
		if (CLstContentCrypt.LstC.Count > 50) {
			int div = CLstContentCrypt.LstC.Count / 10;
			if ((uint)CLstContentCrypt.LstC [div].l > id) {
				for (int i = 0; i < div; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 2].l > id) {
				for (int i = div; i < div * 2; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 3].l > id) {
				for (int i = div * 2; i < div * 3; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 4].l > id) {
				for (int i = div * 3; i < div * 4; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 5].l > id) {
				for (int i = div * 4; i < div * 5; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 6].l > id) {
				for (int i = div * 5; i < div * 6; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 7].l > id) {
				for (int i = div * 6; i < div * 7; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 8].l > id) {
				for (int i = div * 7; i < div * 8; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else if ((uint)CLstContentCrypt.LstC [div * 9].l > id) {
				for (int i = div * 8; i < div * 9; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			} else {
				for (int i = div * 9; i < CLstContentCrypt.LstC.Count; i++) {
					if (id == (uint)CLstContentCrypt.LstC [i].l) {
						return CLstContentCrypt.LstC [i].b;
					}
					if (id < (uint)CLstContentCrypt.LstC [i].l) {
						break;
					}
				}
			}
		} else {
			foreach (ACL c in CLstContentCrypt.LstC) {
				if (id == (uint)c.l) {
					return c.b;
				}
				if (id < (uint)c.l) {
					break;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves one id group into a GC node with one child per id, in order, building CLstIdCrypt
	/// on first use.
	/// </summary>
	private ACL _SearchByGroupId (List<uint> GroupId, CKBL ckbCrypt)
	{
		ACL CRet = new ACL { t = "GC" };
		if (CLstIdCrypt == null) {
			CLstIdCrypt = new ACL ();
			_CreateLstId (0, ckbCrypt);
			SortLstClAsInt (CLstIdCrypt);
		}
		foreach (uint u in GroupId) {
			if (u > 0x00FFFFFE) {
				// special_characters
				CRet.C = new ACL {
					b = new byte[]{ (byte)(u >> 24) }
				};
			} else {
				CRet.C = new ACL {
					b = _SearchByPos (0, _SearchInLstId (u), new List<byte> (), ckbCrypt)
				};
			}
		}
		return CRet;
	}

	/// <summary>
	/// Same as the overload above, but it resolves ids through CLstContentCrypt built from an
	/// unpacked ACL tree.
	/// </summary>
	private ACL _SearchByGroupId (List<uint> GroupId, ACL CC)
	{
		ACL CRet = new ACL { t = "GC" };
		if (CLstContentCrypt == null) {
			CLstContentCrypt = new ACL ();
			_GetAllLst_l (CC, CLstContentCrypt, new List<byte> ());
			SortLstClAsInt (CLstContentCrypt);
		}
		foreach (uint u in GroupId) {
			if (u > 0x00FFFFFE) {
				// special_characters
				CRet.C = new ACL {
					b = new byte[]{ (byte)(u >> 24) }
				};
			} else {
				CRet.C = new ACL {
					b = _SearchContentInLstId (u)
				};
			}
		}
		return CRet;
	}

	#endregion

	#region Delete

	public void ClearAssociate (string theme, byte[] root_associate)
	{
		try {
			SetBusy ();
			if (theme == null) {
				throw new Exception ("Ea9");
			}
			_ClearAssociate (theme, root_associate);
		} catch (Exception ex) {
			throw new Exception ("E92\n" + ex.Message);
		} finally {
			ResetBusy ();
		}
	}

	private void _ClearAssociate (string theme, byte[] root_associate)
	{
		long pos_theme = _GetPosTheme (theme);
		if (pos_theme == -1) {
			throw new Exception ("Eaa");
		}
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL (pos_theme);
		_Clear (0, root_associate, ckbTheme);
		ckbRCC.RewriteCb (pos_theme, ckbTheme.ToCKB ());
	}

	/// <summary>
	/// Follows root through the tree like an exact lookup and calls ClearLst on the node where it
	/// ends. A null or empty root clears at pos, which from _ClearAssociate means the whole theme.
	/// If root ends inside a node, e.g. "ca" against "cat", or a node differs after its first byte,
	/// the walk stops and nothing is cleared.
	/// </summary>
	private static void _Clear (long pos, byte[] root, CKBL ckb)
	{
		if (root == null || root.Length == 0) {
			ckb.ClearLst (pos);
		} else {
			foreach (ACL C in ckb.GetLst(pos).LstC) {
				bool fBreak = false;
				bool fEqual = true;
				if (root.Length > C.b.Length) {
					for (int i = 0; i < C.b.Length; i++) {
						if (root [i] != C.b [i]) {
							fEqual = false;
							break;
						}
						fBreak = true;
					}
					if (fEqual) {
						byte[] tmp = new byte[root.Length - C.b.Length];
						for (int i = 0; i < tmp.Length; i++) {
							tmp [i] = root [i + C.b.Length];
						}
						_Clear (C.p, tmp, ckb);
						break;
					}
				} else if (root.Length == C.b.Length) {
					for (int i = 0; i < C.b.Length; i++) {
						if (root [i] != C.b [i]) {
							fEqual = false;
							break;
						}
						fBreak = true;
					}
					if (fEqual) {
						_Clear (C.p, null, ckb);
						break;
					}
				} else {
					if (root [0] == C.b [0]) {
						fBreak = true;
					}
				}
				if (fBreak) {
					break;
				}
			}
		}
	}

	#endregion

	#region Busy

	/// <summary>
	/// Spin-waits: it tests and sets fBusy under locker and sleeps 10 ms between tries, so a second
	/// caller blocks until the current call's finally resets the flag.
	/// </summary>
	private void SetBusy ()
	{
		while (true) {
			lock (locker) {
				if (!fBusy) {
					fBusy = true;
					break;
				}
			}
			System.Threading.Thread.Sleep (10);
		}
	}

	/// <summary>
	/// Called from each public member's finally, so the flag is released even when the call throws.
	/// </summary>
	private void ResetBusy ()
	{
		fBusy = false;
	}

	#endregion

	#region IDisposableinterface

	/// <summary>
	/// Does not take the busy flag. After this call ckbRCC is null, so a second Dispose does
	/// nothing and other members fail with their coded Exception.
	/// </summary>
	public void Dispose ()
	{
		if (ckbRCC != null) {
			ckbRCC.Dispose ();
			ckbRCC = null;
		}
	}

	#endregion
}
