-- A small sample: two surgeries of hospital H1, forms of the three groups.
insert into SYS_COMPARISON (CP_COMPARISONID, CP_SURGERYGROUP, CP_TABLENAME, CP_COLUMNNAME, CP_TYPE, CP_COLUMNREFCODE, CP_ISNULL, CP_OTHER, CP_OTHERLENGTH, CP_TEXTLENGTH, CP_TOOLTIP) values
(1, 'Preoperative', 'SGY_Pre_Assessment', 'ASA_Class', '0', 'ASA', 'N', 'N', null, null, 'ASA physical status'),
(2, 'Preoperative', 'SGY_Pre_Assessment', 'Smoking', '0', 'YN', 'Y', 'Y', 20, null, null),
(3, 'Preoperative', 'SGY_Pre_Assessment', 'Weight', '2', null, 'Y', 'N', null, null, null),
(4, 'Preoperative', 'SGY_Pre_Assessment', 'Operative_No', '2', null, 'Y', 'N', null, null, null),
(5, 'Intraoperative', 'SGY_Anesthesia_Record', 'Anesthesia_Type', '0', 'ANES', 'Y', 'Y', 30, null, null),
(6, 'Intraoperative', 'SGY_Anesthesia_Record', 'Blood_Loss', '2', null, 'N', 'N', null, null, null),
(7, 'Intraoperative', 'SGY_Anesthesia_Record', 'Start_Time', '2', null, 'Y', 'N', null, null, null),
(8, 'Postoperative', 'SGY_Recovery', 'Pain_Score', '2', null, 'Y', 'N', null, 2, null),
(9, 'Postoperative', 'SGY_Recovery', 'Note', '2', null, 'Y', 'N', null, 100, null);

insert into SURGERY_MAIN values (1, 'H1', 'T001', 'OP001', 'S01'), (2, 'H1', 'T002', 'OP002', 'S02');

insert into SYS_SURGERYITEM select 'S01', CP_COMPARISONID from SYS_COMPARISON;
insert into SYS_SURGERYITEM select 'S02', CP_COMPARISONID from SYS_COMPARISON where CP_SURGERYGROUP <> 'Intraoperative';

insert into SGY_VERIFY values (1, 'SGY_Pre_Assessment');

insert into SYS_WORDTYPE values
('BSC', 'ASA', '1', 'Y', 1), ('BSC', 'ASA', '2', 'Y', 2), ('BSC', 'ASA', '3', 'Y', 3), ('BSC', 'ASA', '4', 'N', 4),
('BSC', 'YN', 'Y', 'Y', 1), ('BSC', 'YN', 'N', 'Y', 2),
('BSC', 'ANES', 'G', 'Y', 1), ('BSC', 'ANES', 'L', 'Y', 2);

insert into SYS_COMPETENCE values ('nurse', 'Q,V'), ('clerk', 'Q,');

insert into SGY_Pre_Assessment values (1, '2', 'N', 62.5, null), (2, '3', 'Pipe, ''rarely''', null, null);
insert into SGY_Anesthesia_Record values (1, 'Epidural', 350, '2026-11-02 08:30:00');
insert into SGY_Recovery values (1, 3, 'Stable'), (2, null, 'Pt''s pain <3 at rest');
